namespace Step.Model.DTOModels.ToolModels
{
    public class DTONewNcShankModel
    {
        // Null while the shank is not placed in a magazine.
        public int? MagazineId { get; set; }
        public int? PositionId { get; set; }
    }
}
