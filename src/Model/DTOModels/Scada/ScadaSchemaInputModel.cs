/*
 * Links a scada input id to its PLC status description.
 */
namespace Step.Model.DTOModels.Scada
{
    public class ScadaSchemaInputModel
    {
        public int Id { get; set; }
        public ScadaSchemaStatusModel Status { get; set; }
    }
}
