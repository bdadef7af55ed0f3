// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    public class PreAndPostPowerOnModel
    {
        public PrePowerOnModel PrePowerOn { get; set; } = new PrePowerOnModel();
        public PostPowerOnModel PostPowerOn { get; set; } = new PostPowerOnModel();
    }
}
