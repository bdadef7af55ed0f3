using System.Collections.Generic;

namespace Step.Model.ConfigModels
{
    // A field of the tool table's configuration.
    public class FieldConfigurationModel
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Dictionary<int, string> SelectValues { get; set; }
    }
}
