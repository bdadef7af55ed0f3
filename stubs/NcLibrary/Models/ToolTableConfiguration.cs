// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using System.Collections.Generic;

namespace CMS_CORE_Library.Models
{
    // The SIEMENS/OSAI tool table's configuration.
    public class ToolTableConfiguration
    {
        public List<ToolFieldModel> ToolsConfiguration { get; set; } = new List<ToolFieldModel>();
        public List<ToolFieldModel> FamilyConfiguration { get; set; } = new List<ToolFieldModel>();
        public List<ToolFieldModel> FamilyReadOnlyConfiguration { get; set; } = new List<ToolFieldModel>();
        public List<ToolFieldModel> ShankConfiguration { get; set; } = new List<ToolFieldModel>();
        public List<ToolFieldModel> MagazinePosConfiguration { get; set; } = new List<ToolFieldModel>();
        public List<SiemensMagazineConfigModel> Magazines { get; set; } = new List<SiemensMagazineConfigModel>();
        public Dictionary<int, CustomFieldModel> OffsetCustomFields { get; set; } = new Dictionary<int, CustomFieldModel>();
        public bool RadiusMetricType { get; set; }
        public bool SelfAdaptivePathOptionActive { get; set; }
        public bool FamilyOptionActive { get; set; }
        public bool MultitoolOptionActive { get; set; }
        public bool OffsetOptionActive { get; set; }
        public bool LifeOption { get; set; }
        public bool SiemensBallufOption { get; set; }
    }
}
