/*
 * Links a scada progress bar id to the PLC address of its value.
 */
namespace Step.Model.DTOModels.Scada
{
    public class ScadaSchemaProgressBarModel
    {
        public int Id { get; set; }
        public string MemValueIndex { get; set; }
    }
}
