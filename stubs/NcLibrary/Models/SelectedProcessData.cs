// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using System.Collections.Generic;

namespace CMS_CORE_Library.Models
{
    // Origin, offset, message and overrides of one process.
    public class SelectedProcessData
    {
        public string Origin { get; set; }
        public int ActiveOffsetId { get; set; }
        public string ProcessMessage { get; set; }
        public int RapidOverride { get; set; }
        public int WorkOverride { get; set; }
        public List<double> OffsetData { get; set; } = new List<double>();
        public int FeedOverride { get; set; }
    }
}
