// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using CMS_CORE_Library.Models.DataStructures;

namespace CMS_CORE_Library.Models
{
    // A process of the control; Id is its number (1..N).
    public class ProcessDataModel
    {
        public int Id { get; set; }
        public bool IsInAlarm { get; set; }
        public string PartProgramName { get; set; }
        public int Reps { get; set; }
        public PROC_STATUS Status { get; set; }
        public string Type { get; set; }
        public bool Visible { get; set; }
        public bool CanLoadProgram { get; set; }
        public bool IsSelected { get; set; }
    }
}
