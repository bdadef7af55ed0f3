/*
 * Groups one layer's scada components by kind, and each list starts empty. Labels and progress
 * bars carry their PLC addresses directly, while buttons, images and inputs point to a status
 * model.
 */
using System.Collections.Generic;

namespace Step.Model.DTOModels.Scada
{
    public class ScadaSchemaLayerModel
    {
        public List<ScadaSchemaLabelModel> Labels { get; set; } = new List<ScadaSchemaLabelModel>();
        public List<ScadaSchemaButtonModel> Buttons { get; set; } = new List<ScadaSchemaButtonModel>();
        public List<ScadaSchemaImageModel> Images { get; set; } = new List<ScadaSchemaImageModel>();
        public List<ScadaSchemaProgressBarModel> ProgressBars { get; set; } = new List<ScadaSchemaProgressBarModel>();
        public List<ScadaSchemaInputModel> Inputs { get; set; } = new List<ScadaSchemaInputModel>();
    }
}
