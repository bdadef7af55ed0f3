using CMS_CORE_Library.Models;
using Step.Model.DatabaseModels;

namespace Step.Model.DTOModels.ToolModels
{
    public class DTONcToolModel : DTONewNcToolModel
    {
        public int Id { get; set; }
        // Offsets are read from the control, not stored in the database.
        public OffsetModel Offset1 { get; set; }
        public OffsetModel Offset2 { get; set; }
        public OffsetModel Offset3 { get; set; }
        // Filled when the entity's family or shank was loaded.
        public DTONcFamilyModel Family { get; set; }
        public DTONcShankModel Shank { get; set; }

        public static explicit operator DTONcToolModel(DbNcToolModel tool)
        {
            if (tool == null)
                return null;
            return new DTONcToolModel
            {
                Id = tool.ToolId,
                Name = tool.Name,
                FamilyId = tool.FamilyId,
                ShankId = tool.ShankId,
                OffsetId1 = tool.OffsetId1,
                OffsetId2 = tool.OffsetId2,
                OffsetId3 = tool.OffsetId3,
                Family = (DTONcFamilyModel)tool.Family,
                // The shank's own tool list is left out, so the conversion does not loop.
                Shank = tool.Shank == null ? null : new DTONcShankModel
                {
                    ShankId = tool.Shank.ShankId,
                    MagazineId = tool.Shank.MagazineId,
                    PositionId = tool.Shank.PositionId
                }
            };
        }
    }
}
