// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using System.Collections.Generic;

namespace CMS_CORE_Library.Models
{
    // A field of the tool table's configuration.
    public class ToolFieldModel
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Dictionary<int, string> SelectValues { get; set; }
    }
}
