// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // The magazine procedure the control is running, if InProgress.
    public class MagazineActionModel
    {
        public int MagazineId { get; set; }
        public int PositionId { get; set; }
        public int ToolId { get; set; }
        public bool InProgress { get; set; }
    }
}
