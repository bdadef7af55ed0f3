// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using System.Collections.Generic;

namespace CMS_CORE_Library.Models
{
    // Pre power-on items by id.
    public class PrePowerOnModel
    {
        public Dictionary<uint, bool> Items { get; set; } = new Dictionary<uint, bool>();
    }
}
