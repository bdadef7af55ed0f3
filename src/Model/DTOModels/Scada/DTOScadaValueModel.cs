/*
 * Holds a scada input's value of any type and whether it is enabled.
 */
namespace Step.Model.DTOModels.Scada
{
    public class DTOScadaValueModel
    {
        public bool IsEnabled { get; set; }
        public object Value { get; set; }
    }
}
