using System.Collections.Generic;

namespace Step.Model.DTOModels
{
    // An operator input the PLC asks for (M156), shaped by its configuration.
    public class DTOM156InputModel
    {
        public int Id { get; set; }
        public bool isM156 { get; set; }
        public Dictionary<int, string> Buttons { get; set; }
        public string Type { get; set; }
        public int Process { get; set; }
        public double Value { get; set; }
    }
}
