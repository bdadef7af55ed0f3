namespace Step.Model.DTOModels.Scada
{
    // PLC addresses and reading rules of a scada component (button, image or input).
    public class ScadaSchemaStatusModel
    {
        public string MemEnabledIndex { get; set; }
        public string MemVisibleIndex { get; set; }
        public bool Negate { get; set; }
        // "read" (Constants.SCADA_ACTION.READ) or "write".
        public string Action { get; set; }
        // A SCADA_MEM_TYPE name, read by SupportFunctions.GetMemTypeFromString.
        public string Type { get; set; }
        public string MemValueIndex { get; set; }
        public int Round { get; set; }
    }
}
