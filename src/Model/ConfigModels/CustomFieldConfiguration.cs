namespace Step.Model.ConfigModels
{
    // A custom field of the tool edges (offsets): where the PLC keeps it and its value type.
    public class CustomFieldConfiguration
    {
        public int plcId { get; set; }
        public string type { get; set; }
    }
}
