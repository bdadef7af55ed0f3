namespace Step.Model.DTOModels.ToolModels
{
    public class DTOSelfAdaptiveModel
    {
        // The self-adaptive path step, 0 to 100.
        public byte Step { get; set; }
    }
}
