using Step.Model.DatabaseModels;
using Step.Model.DTOModels;
using Step.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Step.Database.Controllers
{
    // The part-program queues live in the two static dictionaries (key: process); the instance
    // methods save them to the database, from which they are loaded when the class is first used.
    public class QueueController : IDisposable
    {
        public static Dictionary<int, List<DTOQueueModel>> PartProgramQueue = new Dictionary<int, List<DTOQueueModel>>();
        // The 0-based index, in the process's queue, of the item loaded on the control.
        public static Dictionary<int, int> QueueRunningIndexes = new Dictionary<int, int>();

        private readonly StepDbContext dbCtx = new StepDbContext();

        static QueueController()
        {
            using (StepDbContext ctx = new StepDbContext())
            {
                foreach (var process in ctx.QueueItems.ToList().OrderBy(x => x.ItemOrder).GroupBy(x => x.ProcessId))
                {
                    List<DTOQueueModel> queue = process.Select(x => new DTOQueueModel
                    {
                        Id = x.Id,
                        PartProgramName = x.PartProgramName,
                        Reps = x.Reps,
                        RemainingReps = x.RemainingReps,
                        AbsolutePath = x.AbsolutePath,
                        Status = x.Status
                    }).ToList();
                    PartProgramQueue[process.Key] = queue;
                    // The running item is the first one not finished yet, or the last one.
                    int running = queue.FindIndex(x => x.Status != Constants.QUEUE_ITEM_STATUS.STOPPED);
                    QueueRunningIndexes[process.Key] = running >= 0 ? running : queue.Count - 1;
                }
            }
        }

        // Saves every process's queue as it is in memory.
        public void UpdateQueue()
        {
            foreach (int processId in PartProgramQueue.Keys.Union(dbCtx.QueueItems.Select(x => x.ProcessId).Distinct().ToList()).ToList())
                StoreQueue(processId);
            dbCtx.SaveChanges();
        }

        // Renumbers the process's queue (Id = place + 1) and saves it.
        public void UpdateQueueIdsAndSave(int processId)
        {
            if (PartProgramQueue.TryGetValue(processId, out List<DTOQueueModel> queue))
            {
                for (int i = 0; i < queue.Count; i++)
                    queue[i].Id = i + 1;
            }
            StoreQueue(processId);
            dbCtx.SaveChanges();
        }

        // itemIndex is the item's 0-based place in the queue.
        public void UpdateReps(int processId, int itemIndex, int reps)
        {
            DbQueueItemModel item = dbCtx.QueueItems.Find(processId, itemIndex);
            if (item == null)
            {
                StoreQueue(processId);
            }
            else
            {
                item.Reps = reps;
                item.RemainingReps = reps;
            }
            dbCtx.SaveChanges();
        }

        public void Dispose()
        {
            dbCtx.Dispose();
        }

        // Makes the process's stored rows match its queue in memory (no queue: no rows).
        private void StoreQueue(int processId)
        {
            if (!PartProgramQueue.TryGetValue(processId, out List<DTOQueueModel> queue))
                queue = new List<DTOQueueModel>();
            List<DbQueueItemModel> rows = dbCtx.QueueItems.Where(x => x.ProcessId == processId).ToList();
            for (int i = 0; i < queue.Count; i++)
            {
                DbQueueItemModel row = rows.FirstOrDefault(x => x.ItemOrder == i);
                if (row == null)
                {
                    row = new DbQueueItemModel { ProcessId = processId, ItemOrder = i };
                    dbCtx.QueueItems.Add(row);
                }
                row.Id = queue[i].Id;
                row.PartProgramName = queue[i].PartProgramName;
                row.Reps = queue[i].Reps;
                row.RemainingReps = queue[i].RemainingReps;
                row.AbsolutePath = queue[i].AbsolutePath;
                row.Status = queue[i].Status;
            }
            dbCtx.QueueItems.RemoveRange(rows.Where(x => x.ItemOrder >= queue.Count).ToList());
        }
    }
}
