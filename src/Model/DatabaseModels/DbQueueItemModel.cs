/*
 * Maps the QueueItems table, keyed by process and place in the queue. Each row holds the program
 * to run, its repetition counts and a status from Constants.QUEUE_ITEM_STATUS.
 */
using Step.Utils;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Step.Model.DatabaseModels
{
    // One item of a process's part-program queue; ItemOrder is its 0-based place in the queue.
    [Table("QueueItems")]
    public class DbQueueItemModel
    {
        /// <summary>
        /// ProcessId and ItemOrder together form the key, with ProcessId first. Neither is
        /// generated by the database, so different processes can each hold an item at the same
        /// order.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ProcessId { get; set; }
        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ItemOrder { get; set; }
        /// <summary>
        /// Id is a plain column outside the key.
        /// </summary>
        public int Id { get; set; }
        public string PartProgramName { get; set; }
        public int Reps { get; set; }
        public int RemainingReps { get; set; }
        public string AbsolutePath { get; set; }
        public Constants.QUEUE_ITEM_STATUS Status { get; set; }
    }
}
