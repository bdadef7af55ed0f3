/*
 * Describes one process: its id, type, loaded part program and reps, status, and whether it is
 * visible, in alarm or able to load a program.
 */
using CMS_CORE_Library.Models.DataStructures;

namespace Step.Model.DTOModels
{
    public class ProcessModel
    {
        public int Id { get; set; }
        public bool IsInAlarm { get; set; }
        public string PartProgramName { get; set; }
        public int Reps { get; set; }
        public PROC_STATUS Status { get; set; }
        public string Type { get; set; }
        public bool Visible { get; set; }
        public bool CanLoadProgram { get; set; }
    }
}
