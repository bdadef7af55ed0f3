// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // A tool family, addressed by name.
    public class FamilyModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
