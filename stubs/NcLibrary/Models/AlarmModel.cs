// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // An alarm of the control (Process 0) or of one of its processes.
    public class AlarmModel
    {
        public uint Id { get; set; }
        public string Message { get; set; }
        public ushort Process { get; set; }
    }
}
