/*
 * Reports whether the scada label with this id is visible.
 */
namespace Step.Model.DTOModels.Scada
{
    public class DTOScadaLabelModel
    {
        public int Id { get; set; }
        public bool IsVisible { get; set; }
    }
}
