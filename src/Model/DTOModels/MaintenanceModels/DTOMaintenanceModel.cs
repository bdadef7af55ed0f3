/*
 * Carries one maintenance task for the client: its dates, interval, progress figures, the current
 * and original PLC counters, permission flags and the assigned maintainer.
 */
using System;

namespace Step.Model.DTOModels.MaintenanceModels
{
    public class DTOMaintenanceModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime Deadline { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// This is nullable, like the two dates below it, and stays null while no value is set.
        /// </summary>
        public int? Interval { get; set; }
        public DateTime? LastExpirationDate { get; set; }
        public DateTime? LastPerformedDate { get; set; }
        public string Type { get; set; }
        public string UnitOfMeasure { get; set; }
        public int PercentageOfCompletion { get; set; }
        public TimeSpan MissingDays { get; set; }
        public uint PlcCounter { get; set; }
        public uint OriginalPlcCounter { get; set; }
        public bool CreatedByCms { get; set; }
        public bool CanEdit { get; set; }
        public bool CanPerform { get; set; }
        public DTOMessageUserModel Maintainer { get; set; }
    }
}
