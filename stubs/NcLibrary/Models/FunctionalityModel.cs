// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // A PLC function id and whether the PLC enables it.
    public class FunctionalityModel
    {
        public int Id { get; set; }
        public bool Active { get; set; }
    }
}
