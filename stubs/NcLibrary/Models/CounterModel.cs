// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // A machine counter; Value is in seconds.
    public class CounterModel
    {
        public uint Id { get; set; }
        public uint Value { get; set; }
    }
}
