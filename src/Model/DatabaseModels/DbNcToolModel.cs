/*
 * Maps the NcTools table and converts to and from the control library's NcToolModel by copying the
 * id, the name, the family and shank ids and the three offset ids. A tool may belong to a family
 * and may sit on a shank, and both are optional. Both conversions carry only the ids and leave the
 * Family and Shank objects null.
 */
using CMS_CORE_Library.Models;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Step.Model.DatabaseModels
{
    [Table("NcTools")]
    public class DbNcToolModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short ToolId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Null when the tool has no family; otherwise holds a DbNcFamilyModel.FamilyId.
        /// </summary>
        public short? FamilyId { get; set; }
        /// <summary>
        /// Null when the tool is not on a shank; otherwise holds a DbNcShankModel.ShankId.
        /// </summary>
        public short? ShankId { get; set; }
        public short? OffsetId1 { get; set; }
        public short? OffsetId2 { get; set; }
        public short? OffsetId3 { get; set; }

        /// <summary>
        /// ForeignKey ties Family to FamilyId and Shank to ShankId. Because both ids are nullable,
        /// both relations are optional.
        /// </summary>
        [ForeignKey("FamilyId")]
        public DbNcFamilyModel Family { get; set; }
        [ForeignKey("ShankId")]
        public DbNcShankModel Shank { get; set; }

        public static explicit operator NcToolModel(DbNcToolModel tool)
        {
            return new NcToolModel
            {
                ToolId = tool.ToolId,
                Name = tool.Name,
                FamilyId = tool.FamilyId,
                ShankId = tool.ShankId,
                OffsetId1 = tool.OffsetId1,
                OffsetId2 = tool.OffsetId2,
                OffsetId3 = tool.OffsetId3
            };
        }

        public static explicit operator DbNcToolModel(NcToolModel tool)
        {
            return new DbNcToolModel
            {
                ToolId = tool.ToolId,
                Name = tool.Name,
                FamilyId = tool.FamilyId,
                ShankId = tool.ShankId,
                OffsetId1 = tool.OffsetId1,
                OffsetId2 = tool.OffsetId2,
                OffsetId3 = tool.OffsetId3
            };
        }
    }
}
