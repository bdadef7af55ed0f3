using System.Collections.Generic;

namespace Step.Model.DTOModels
{
    // An operator input the PLC asks for (M155).
    public class DTOM155InputModel
    {
        public Dictionary<int, string> Buttons { get; set; }
        public bool IsNeeded { get; set; }
        public string Message { get; set; }
        public int Process { get; set; }
        public string Type { get; set; }
        public double Value { get; set; }
    }
}
