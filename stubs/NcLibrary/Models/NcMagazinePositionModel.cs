// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    public class NcMagazinePositionModel
    {
        public int MagazineId { get; set; }
        public int PositionId { get; set; }
        public bool Disabled { get; set; }
        public byte Type { get; set; }
    }
}
