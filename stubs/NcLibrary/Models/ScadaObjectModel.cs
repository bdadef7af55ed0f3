// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using CMS_CORE_Library.Models.DataStructures;

namespace CMS_CORE_Library.Models
{
    // One PLC address to read in a batch; Value is filled by the read.
    public class ScadaObjectModel
    {
        public int Id { get; set; }
        public string Address { get; set; }
        public SCADA_MEM_TYPE MemType { get; set; }
        public int Round { get; set; }
        public string Action { get; set; }
        public int ObjectType { get; set; }
        public object Value { get; set; }
    }
}
