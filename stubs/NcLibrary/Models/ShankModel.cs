// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using System.Collections.Generic;

namespace CMS_CORE_Library.Models
{
    // A multi-tool shank: Tools maps its positions 1..Positions to tool ids.
    public class ShankModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Positions { get; set; }
        public Dictionary<int, int> Tools { get; set; } = new Dictionary<int, int>();
    }
}
