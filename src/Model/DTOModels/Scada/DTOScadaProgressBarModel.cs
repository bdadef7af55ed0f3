/*
 * Reports a scada progress bar's value as one byte, from 0 to 255.
 */
namespace Step.Model.DTOModels.Scada
{
    public class DTOScadaProgressBarModel
    {
        public int Id { get; set; }
        public byte Value { get; set; }
    }
}
