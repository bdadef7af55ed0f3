// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    public class NcShankModel
    {
        public short ShankId { get; set; }
        public int? MagazineId { get; set; }
        public int? PositionId { get; set; }
    }
}
