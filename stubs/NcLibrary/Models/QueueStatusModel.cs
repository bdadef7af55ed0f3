// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using CMS_CORE_Library.Models.DataStructures;

namespace CMS_CORE_Library.Models
{
    // The program queue of one process; LoadNextProgram asks for the next program.
    public class QueueStatusModel
    {
        public ushort ProcessId { get; set; }
        public QUEUE_STATUS Status { get; set; }
        public bool StartStopQueueEnabled { get; set; }
        public bool LoadNextProgram { get; set; }
    }
}
