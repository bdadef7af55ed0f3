/*
 * Carries one PLC alarm: its id, whether it is a warning, its process, its timestamp and both
 * restoration flags.
 */
using System;

namespace Step.Model.DTOModels.AlarmModels
{
    public class DTOPlcAlarmModel
    {
        public uint Id { get; set; }
        public bool IsWarning { get; set; }
        public ushort Process { get; set; }
        public bool RestorationIsActive { get; set; }
        public DateTime DateTime { get; set; }
        public bool RestorationIsEnabled { get; set; }
    }
}
