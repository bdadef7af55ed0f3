namespace Step.Model.DTOModels.Scada
{
    public class ScadaSchemaLabelModel
    {
        public int Id { get; set; }
        // PLC address of the visibility bit; null for a label that is always shown.
        public string MemEnabledIndex { get; set; }
    }
}
