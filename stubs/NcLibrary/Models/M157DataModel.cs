// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    // M157: the countdown timer of a process.
    public class M157DataModel
    {
        public int Process { get; set; }
        public bool CountdownIsActive { get; set; }
        public ushort Timer { get; set; }
        public bool TimerInputNeeded { get; set; }
    }
}
