using System.Collections.Generic;

namespace Step.Model.ConfigModels
{
    // The option members carry the names and types of the library's ToolManagerOptionsModel, so that
    // SupportFunctions.CopyProperties can hand them to the control.
    public class ToolManagerConfigModel
    {
        public bool OffsetOpt { get; set; }
        public bool FamilyOpt { get; set; }
        public bool ShankOpt { get; set; }
        public bool TcpOpt { get; set; }
        public bool CoolingOpt { get; set; }
        public bool DynamicCompensationOpt { get; set; }
        public bool GammaOpt { get; set; }
        public bool LifeOpt { get; set; }
        public bool MagPosTypeOpt { get; set; }
        public bool MultidimensionalShankOpt { get; set; }
        public bool SelfAdaptivePathOpt { get; set; }
        public bool BallufOpt { get; set; }
        public bool ReviveOpt { get; set; }
        public bool IntegrityCheckOpt { get; set; }
        // "RADIUS" selects the radius metric.
        public string ToolMetricType { get; set; }
        public List<MagazineNamesModel> MagazineNames { get; set; } = new List<MagazineNamesModel>();
        public List<ToolTypeConfigModel> ToolTypes { get; set; } = new List<ToolTypeConfigModel>();
        public List<OffsetCustomFieldConfigModel> OffsetCustomFields { get; set; } = new List<OffsetCustomFieldConfigModel>();
    }
}
