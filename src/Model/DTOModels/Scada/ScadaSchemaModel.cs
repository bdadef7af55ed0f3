/*
 * Describes a scada page's layout: its id, name, production page flag and its layers, which start
 * as an empty list.
 */
using System.Collections.Generic;

namespace Step.Model.DTOModels.Scada
{
    public class ScadaSchemaModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsInProductionPage { get; set; }
        public List<ScadaSchemaLayerModel> Layers { get; set; } = new List<ScadaSchemaLayerModel>();
    }
}
