/*
 * Maps the PerformedMaintenances table, with one record for each time a maintenance task is
 * carried out, holding the date, a control word and an optional maintainer. MaintenanceId refers
 * to the task by id only, with no navigation property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Step.Model.DatabaseModels
{
    [Table("PerformedMaintenances")]
    public class DbPerformedMaintenanceModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int PerformedMaintenanceId { get; set; }
        public int MaintenanceId { get; set; }
        // The PLC counter, in whole minutes, when the task was performed.
        public int CounterValue { get; set; }
        public DateTime Date { get; set; }
        public int ControlWord { get; set; }
        public int? MaintainerId { get; set; }

        /// <summary>
        /// Links to a user through the nullable MaintainerId, so a record may have no maintainer.
        /// </summary>
        [ForeignKey("MaintainerId")]
        public DbUserModel Maintainer { get; set; }
    }
}
