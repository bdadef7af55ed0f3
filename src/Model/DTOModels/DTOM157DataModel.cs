/*
 * Carries one process's countdown state, its timer and whether a timer input is needed.
 */
namespace Step.Model.DTOModels
{
    public class DTOM157DataModel
    {
        public bool CountdownIsActive { get; set; }
        public int Process { get; set; }
        public ushort Timer { get; set; }
        public bool TimerInputNeeded { get; set; }
    }
}
