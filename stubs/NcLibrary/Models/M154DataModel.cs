// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // M154: a message that a process asks the operator to acknowledge.
    public class M154DataModel
    {
        public int Process { get; set; }
        public string Message { get; set; }
    }
}
