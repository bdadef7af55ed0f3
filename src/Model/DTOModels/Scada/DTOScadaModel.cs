/*
 * Carries the live state of one scada page. It holds the page's id, name and production page flag.
 * Buttons, labels, images, progress bars and inputs each have their own list, and each list starts
 * empty.
 */
using System.Collections.Generic;

namespace Step.Model.DTOModels.Scada
{
    public class DTOScadaModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsInProductionPage { get; set; }
        public List<DTOScadaButtonModel> Buttons { get; set; } = new List<DTOScadaButtonModel>();
        public List<DTOScadaLabelModel> Labels { get; set; } = new List<DTOScadaLabelModel>();
        public List<DTOScadaImageModel> Images { get; set; } = new List<DTOScadaImageModel>();
        public List<DTOScadaProgressBarModel> ProgressBars { get; set; } = new List<DTOScadaProgressBarModel>();
        public List<DTOScadaInputModel> Inputs { get; set; } = new List<DTOScadaInputModel>();
    }
}
