namespace Step.Model.DTOModels.ToolModels
{
    public class DTONewNcToolModel
    {
        public string Name { get; set; }
        public short? FamilyId { get; set; }
        public short? ShankId { get; set; }
        // An offset id of null or 0 is an empty slot.
        public short? OffsetId1 { get; set; }
        public short? OffsetId2 { get; set; }
        public short? OffsetId3 { get; set; }
    }
}
