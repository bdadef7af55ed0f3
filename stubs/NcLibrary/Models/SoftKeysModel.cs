// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    public class SoftKeysModel
    {
        public uint Id { get; set; }
        public bool Active { get; set; }
        public int Value { get; set; }
    }
}
