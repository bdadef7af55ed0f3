using System;

namespace Step.Model.DTOModels
{
    // One change of a head's value, with when it was seen.
    public class DTOHistoricalArrayModel
    {
        public int Head { get; set; }
        public int Value { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
