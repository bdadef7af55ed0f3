/*
 * Holds only the unsigned id of a control soft key.
 */
namespace Step.Model.ConfigModels
{
    public class NcSoftKeyConfigModel
    {
        public uint Id { get; set; }
    }
}
