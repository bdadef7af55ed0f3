// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using System.Collections.Generic;
using CMS_CORE_Library.Models.DataStructures;

namespace CMS_CORE_Library.Models
{
    // M155: an operator input that a process waits for.
    public class M155InputIsNeededModel
    {
        public int Process { get; set; }
        public bool IsNeeded { get; set; }
        public string Message { get; set; }
        public M155_INPUT_TYPE Type { get; set; }
        public Dictionary<int, string> Buttons { get; set; } = new Dictionary<int, string>();
        public double Value { get; set; }
    }
}
