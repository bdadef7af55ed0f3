// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using System.Collections.Generic;

namespace CMS_CORE_Library.Models
{
    public class ActiveProgramDataModel
    {
        public string Path { get; set; }
        public List<string> IsoLines { get; set; } = new List<string>();
        public int TimeLeft { get; set; }
    }
}
