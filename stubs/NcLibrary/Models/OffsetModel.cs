// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    public class OffsetModel
    {
        public short Id { get; set; }
        public double Length { get; set; }
    }
}
