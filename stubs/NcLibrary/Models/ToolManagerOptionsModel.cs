// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    public class ToolManagerOptionsModel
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
        public string ToolMetricType { get; set; }
    }
}
