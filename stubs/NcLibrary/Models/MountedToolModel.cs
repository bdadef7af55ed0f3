// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // What sits at a magazine position: a tool or a multi-tool shank.
    public class MountedToolModel
    {
        public int MagazineId { get; set; }
        public int PositionId { get; set; }
        public int? ToolId { get; set; }
        public int? ShankId { get; set; }
    }
}
