using System.Collections.Generic;

namespace Step.Model.DTOModels
{
    // Positions of a process's axes, one value per axis in axis order. Fields: the control fills them by ref.
    public class DTOAxesModel
    {
        public List<double> interpolated = new List<double>();
        public List<double> machine = new List<double>();
        public List<double> programmePos = new List<double>();
        public List<double> toGo = new List<double>();
    }
}
