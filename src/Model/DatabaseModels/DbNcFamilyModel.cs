/*
 * Maps the NcFamilies table of tool families and converts to and from the control library's
 * NcFamilyModel by copying the id, name and both sizes. Neither conversion copies the Tools
 * collection.
 */
using CMS_CORE_Library.Models;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Step.Model.DatabaseModels
{
    [Table("NcFamilies")]
    public class DbNcFamilyModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short FamilyId { get; set; }
        public string Name { get; set; }
        // Sizes in magazine positions: a size s reaches s / 2 positions from the tool's centre.
        public double LeftSize { get; set; }
        public double RightSize { get; set; }

        /// <summary>
        /// Starts as an empty list, so a family made by either conversion holds no tools.
        /// </summary>
        public ICollection<DbNcToolModel> Tools { get; set; } = new List<DbNcToolModel>();

        public static explicit operator NcFamilyModel(DbNcFamilyModel family)
        {
            return new NcFamilyModel
            {
                FamilyId = family.FamilyId,
                Name = family.Name,
                LeftSize = family.LeftSize,
                RightSize = family.RightSize
            };
        }

        /// <summary>
        /// The row returned here has an empty Tools list, so it carries no links to tools.
        /// </summary>
        public static explicit operator DbNcFamilyModel(NcFamilyModel family)
        {
            return new DbNcFamilyModel
            {
                FamilyId = family.FamilyId,
                Name = family.Name,
                LeftSize = family.LeftSize,
                RightSize = family.RightSize
            };
        }
    }
}
