using System.Collections.Generic;
using CMS_CORE_Library.Models;

namespace Step.Model.DTOModels
{
    public class DTOPowerOnDataModel
    {
        public PrePowerOnModel PrePowerOn { get; set; }
        public PostPowerOnModel PostPowerOn { get; set; }
        // Field: the control fills it by ref.
        public List<bool> AxisReset = new List<bool>();
    }
}
