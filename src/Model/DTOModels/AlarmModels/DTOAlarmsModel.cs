/*
 * Groups the current alarms into control, process and PLC alarm lists, and each list starts empty
 * instead of null.
 */
using System.Collections.Generic;

namespace Step.Model.DTOModels.AlarmModels
{
    public class DTOAlarmsModel
    {
        public List<GenericAlarmModel> NcAlarms { get; set; } = new List<GenericAlarmModel>();
        public List<ProcessAlarmModel> ProcessAlarms { get; set; } = new List<ProcessAlarmModel>();
        public List<DTOPlcAlarmModel> PlcAlarms { get; set; } = new List<DTOPlcAlarmModel>();
    }
}
