/*
 * Maps the NcShanks table of multi-tool shanks and converts to and from the control library's
 * NcShankModel by copying the id and the magazine placement. Neither conversion copies the Tools
 * collection.
 */
using CMS_CORE_Library.Models;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Step.Model.DatabaseModels
{
    [Table("NcShanks")]
    public class DbNcShankModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short ShankId { get; set; }
        // Null while the shank is not placed in a magazine.
        public int? MagazineId { get; set; }
        /// <summary>
        /// Gives the position within MagazineId and is nullable in the same way.
        /// </summary>
        public int? PositionId { get; set; }

        /// <summary>
        /// Starts as an empty list, so a shank made by the NcShankModel conversion holds no tools.
        /// </summary>
        public ICollection<DbNcToolModel> Tools { get; set; } = new List<DbNcToolModel>();

        public static explicit operator NcShankModel(DbNcShankModel shank)
        {
            return new NcShankModel
            {
                ShankId = shank.ShankId,
                MagazineId = shank.MagazineId,
                PositionId = shank.PositionId
            };
        }

        public static explicit operator DbNcShankModel(NcShankModel shank)
        {
            return new DbNcShankModel
            {
                ShankId = shank.ShankId,
                MagazineId = shank.MagazineId,
                PositionId = shank.PositionId
            };
        }
    }
}
