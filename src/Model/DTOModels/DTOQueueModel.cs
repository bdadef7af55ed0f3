using Step.Utils;

namespace Step.Model.DTOModels
{
    public class DTOQueueModel
    {
        // 1-based; equal to the item's place in the queue plus one.
        public int Id { get; set; }
        public string PartProgramName { get; set; }
        public int Reps { get; set; }
        public int RemainingReps { get; set; }
        public string AbsolutePath { get; set; }
        public Constants.QUEUE_ITEM_STATUS Status { get; set; }
    }
}
