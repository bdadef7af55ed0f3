// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    public class SiemensMagazineConfigModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int MaxPositions { get; set; }
        public bool AssistedToolingIsActive { get; set; }
    }
}
