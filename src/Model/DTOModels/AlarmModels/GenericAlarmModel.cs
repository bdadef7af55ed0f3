/*
 * Carries an alarm's id, message text, timestamp and restoration flag, and ProcessAlarmModel
 * extends it.
 */
using System;

namespace Step.Model.DTOModels.AlarmModels
{
    public class GenericAlarmModel
    {
        public uint Id { get; set; }
        public string Message { get; set; }
        public DateTime DateTime { get; set; }
        public bool RestorationIsEnabled { get; set; }
    }
}
