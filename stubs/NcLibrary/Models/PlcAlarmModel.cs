// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // A message raised by the PLC.
    public class PlcAlarmModel
    {
        public uint Id { get; set; }
        public string Message { get; set; }
        public bool IsWarning { get; set; }
        public ushort Process { get; set; }
        public bool RestorationIsActive { get; set; }
    }
}
