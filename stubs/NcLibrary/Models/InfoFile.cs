// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using System;
using System.Collections.Generic;

namespace CMS_CORE_Library.Models
{
    // A file of the control, by absolute path.
    public class InfoFile
    {
        public string Name { get; set; }
        public string PreviewBase64 { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastModDate { get; set; }
        public string AbsolutePath { get; set; }
        public List<string> Content { get; set; } = new List<string>();
    }
}
