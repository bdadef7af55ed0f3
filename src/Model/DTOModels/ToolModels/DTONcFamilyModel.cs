/*
 * Adds the family id to a family's name and sizes, built from a database family by an explicit
 * cast that turns null into null.
 */
using Step.Model.DatabaseModels;

namespace Step.Model.DTOModels.ToolModels
{
    public class DTONcFamilyModel : DTONewNcFamilyModel
    {
        public short FamilyId { get; set; }

        public static explicit operator DTONcFamilyModel(DbNcFamilyModel family)
        {
            if (family == null)
                return null;
            return new DTONcFamilyModel
            {
                FamilyId = family.FamilyId,
                Name = family.Name,
                LeftSize = family.LeftSize,
                RightSize = family.RightSize
            };
        }
    }
}
