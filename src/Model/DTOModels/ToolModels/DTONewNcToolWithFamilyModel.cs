namespace Step.Model.DTOModels.ToolModels
{
    // A tool with the sizes of its own family (used when the family option is off); the family
    // members carry the names of DTONewNcFamilyModel so that they can be copied into it.
    public class DTONewNcToolWithFamilyModel : DTONewNcToolModel
    {
        public double LeftSize { get; set; }
        public double RightSize { get; set; }
    }
}
