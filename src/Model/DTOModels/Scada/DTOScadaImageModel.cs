/*
 * Reports whether the scada image with this id is visible.
 */
namespace Step.Model.DTOModels.Scada
{
    public class DTOScadaImageModel
    {
        public int Id { get; set; }
        public bool IsVisible { get; set; }
    }
}
