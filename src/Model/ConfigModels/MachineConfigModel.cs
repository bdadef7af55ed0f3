/*
 * Holds a machine's model string and its numeric machine id.
 */
namespace Step.Model.ConfigModels
{
    public class MachineConfigModel
    {
        public string Model { get; set; }
        public int MachineId { get; set; }
    }
}
