// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    public class CustomFieldModel
    {
        public int PlcId { get; set; }
        public string Type { get; set; }
    }
}
