// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // One magazine: positions 1..MaxPositions.
    public class NcMagazineConfigModel
    {
        public int Id { get; set; }
        public int MaxPositions { get; set; }
        public global::CMS_CORE_Library.DataStructures.NC_MAGAZINE_TYPE Type { get; set; }
    }
}
