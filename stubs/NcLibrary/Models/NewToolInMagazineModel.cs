// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // A tool or a multi-tool shank (exactly one of the two) to load at a position.
    public class NewToolInMagazineModel
    {
        public int PositionId { get; set; }
        public int? ToolId { get; set; }
        public int? ShankId { get; set; }
    }
}
