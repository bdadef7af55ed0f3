// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    public class NcFamilyModel
    {
        public short FamilyId { get; set; }
        public string Name { get; set; }
        public double LeftSize { get; set; }
        public double RightSize { get; set; }
    }
}
