// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // A cutting edge of a tool.
    public class EdgeModel
    {
        public int Id { get; set; }
        public double Length { get; set; }
    }
}
