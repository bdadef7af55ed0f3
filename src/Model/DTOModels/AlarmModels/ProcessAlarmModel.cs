/*
 * Adds to a generic alarm the number of its process.
 */
namespace Step.Model.DTOModels.AlarmModels
{
    public class ProcessAlarmModel : GenericAlarmModel
    {
        public ushort Process { get; set; }
    }
}
