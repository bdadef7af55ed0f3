// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using CMS_CORE_Library.Models.DataStructures;

namespace CMS_CORE_Library.Models
{
    public class AxisModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsSelectable { get; set; }
        public AXIS_TYPE Type { get; set; }
    }
}
