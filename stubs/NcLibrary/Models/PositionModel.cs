// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // A magazine position of the SIEMENS/OSAI tool table.
    public class PositionModel
    {
        public int MagazineId { get; set; }
        public int PositionId { get; set; }
        public bool Disabled { get; set; }
        public int Type { get; set; }
    }
}
