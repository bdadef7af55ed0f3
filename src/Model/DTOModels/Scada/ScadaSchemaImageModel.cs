/*
 * Links a scada image id to its PLC status description.
 */
namespace Step.Model.DTOModels.Scada
{
    public class ScadaSchemaImageModel
    {
        public int Id { get; set; }
        public ScadaSchemaStatusModel Status { get; set; }
    }
}
