/*
 * Reports a control soft key's id, whether it is active and its value.
 */
namespace Step.Model.DTOModels
{
    public class DTONcSoftKeyModel
    {
        public uint Id { get; set; }
        public bool Active { get; set; }
        public int Value { get; set; }
    }
}
