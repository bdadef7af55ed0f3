/*
 * Holds a family's name and its left and right sizes.
 */
namespace Step.Model.DTOModels.ToolModels
{
    public class DTONewNcFamilyModel
    {
        public string Name { get; set; }
        public double LeftSize { get; set; }
        public double RightSize { get; set; }
    }
}
