// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using System.Collections.Generic;

namespace CMS_CORE_Library.Models
{
    // A tool of the SIEMENS/OSAI tool table; ShankId is set while it sits in a multi-tool shank.
    public class SiemensToolModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string FamilyName { get; set; }
        public int? ShankId { get; set; }
        public List<EdgeModel> Edges { get; set; } = new List<EdgeModel>();
    }
}
