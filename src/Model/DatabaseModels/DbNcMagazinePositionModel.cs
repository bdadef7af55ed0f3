/*
 * Maps the NcMagazinePositions table and converts a row into the control library's
 * NcMagazinePositionModel field by field. This file converts only from the database row to the
 * library model.
 */
using CMS_CORE_Library.Models;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Step.Model.DatabaseModels
{
    [Table("NcMagazinePositions")]
    public class DbNcMagazinePositionModel
    {
        /// <summary>
        /// MagazineId and PositionId together form a composite key, with MagazineId first by Column
        /// Order. Neither is generated by the database, so the same PositionId can appear once in
        /// each magazine.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int MagazineId { get; set; }
        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int PositionId { get; set; }
        public bool Disabled { get; set; }
        public byte Type { get; set; }

        public static explicit operator NcMagazinePositionModel(DbNcMagazinePositionModel position)
        {
            return new NcMagazinePositionModel
            {
                MagazineId = position.MagazineId,
                PositionId = position.PositionId,
                Disabled = position.Disabled,
                Type = position.Type
            };
        }
    }
}
