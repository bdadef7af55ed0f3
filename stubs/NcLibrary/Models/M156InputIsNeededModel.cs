// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // M156: an operator input configured by id.
    public class M156InputIsNeededModel
    {
        public int Id { get; set; }
        public int Process { get; set; }
        public double Value { get; set; }
    }
}
