/*
 * Pairs a scada input id with its current value and enabled state.
 */
namespace Step.Model.DTOModels.Scada
{
    public class DTOScadaInputModel
    {
        public int Id { get; set; }
        public DTOScadaValueModel Value { get; set; }
    }
}
