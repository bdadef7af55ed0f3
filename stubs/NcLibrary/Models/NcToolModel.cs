// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.

namespace CMS_CORE_Library.Models
{
    public class NcToolModel
    {
        public short ToolId { get; set; }
        public string Name { get; set; }
        public short? FamilyId { get; set; }
        public short? ShankId { get; set; }
        public short? OffsetId1 { get; set; }
        public short? OffsetId2 { get; set; }
        public short? OffsetId3 { get; set; }
    }
}
