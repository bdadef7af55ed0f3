using Step.Utils;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Step.Model.DatabaseModels
{
    [Table("Maintenances")]
    public class DbMaintenanceModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int MaintenanceId { get; set; }
        public Constants.MAINTENANCE_TYPE Type { get; set; }
        // The PLC counter that drives a TIME task.
        public int CounterId { get; set; }
        public Constants.MAINTENANCE_UNIT? UnitOfMeasure { get; set; }
        public int? Interval { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime Deadline { get; set; }
        public DateTime? LastExpirationDate { get; set; }
        // The user who created the task; null for a task created by CMS.
        public int? UserId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
