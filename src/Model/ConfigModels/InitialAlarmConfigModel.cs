/*
 * Pairs a PLC alarm id with whether its restore is active.
 */
namespace Step.Model.ConfigModels
{
    public class InitialAlarmConfigModel
    {
        public uint PlcId { get; set; }
        public bool RestoreIsActive { get; set; }
    }
}
