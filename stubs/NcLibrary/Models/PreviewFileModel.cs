// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    public class PreviewFileModel
    {
        public string Name { get; set; }
        public string AbsolutePath { get; set; }
    }
}
