using System.Collections.Generic;

namespace Step.Model.ConfigModels
{
    // An M156 operator input: its buttons (by value, with a label) and its input type.
    public class InputOperatorConfigModel
    {
        public int Id { get; set; }
        public Dictionary<int, string> Buttons { get; set; }
        public string Type { get; set; }
    }
}
