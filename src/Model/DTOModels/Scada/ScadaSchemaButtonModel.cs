/*
 * Links a scada button id to its PLC status description.
 */
namespace Step.Model.DTOModels.Scada
{
    public class ScadaSchemaButtonModel
    {
        public int Id { get; set; }
        public ScadaSchemaStatusModel Status { get; set; }
    }
}
