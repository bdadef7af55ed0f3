/*
 * Reports whether the scada button with this id is enabled.
 */
namespace Step.Model.DTOModels.Scada
{
    public class DTOScadaButtonModel
    {
        public int Id { get; set; }
        public bool IsEnabled { get; set; }
    }
}
