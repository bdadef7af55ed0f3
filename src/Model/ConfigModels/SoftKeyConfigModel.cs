using System.Collections.Generic;
using Step.Utils;

namespace Step.Model.ConfigModels
{
    // A user soft key; a GROUP key holds its keys in SubKeys.
    public class SoftKeyConfigModel
    {
        public int Id { get; set; }
        public uint PlcId { get; set; }
        public Constants.SOFTKEY_TYPE Type { get; set; }
        public string Category { get; set; }
        public bool IsVisible { get; set; }
        public List<SoftKeyConfigModel> SubKeys { get; set; } = new List<SoftKeyConfigModel>();
    }
}
