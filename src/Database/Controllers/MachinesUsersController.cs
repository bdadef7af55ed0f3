using System;
using System.Linq;

namespace Step.Database.Controllers
{
    public class MachinesUsersController : IDisposable
    {
        private readonly StepDbContext dbCtx = new StepDbContext();

        // Compares the first user's role rank on the machine with the second user's, CompareTo style:
        // positive when the first outranks the second, 0 for the same rank. A user with no role on
        // the machine ranks below everyone.
        public int CompareUsersRole(int userId, int otherUserId, int machineId)
        {
            int? rank = FindRank(userId, machineId);
            int? otherRank = FindRank(otherUserId, machineId);
            if (rank == null)
                return -1;
            if (otherRank == null)
                return 1;
            return Math.Sign(rank.Value.CompareTo(otherRank.Value));
        }

        public bool UserIsCmsAdmin(int machineId, int userId)
        {
            return dbCtx.MachinesUsers.Any(x => x.MachineId == machineId && x.UserId == userId && x.Role.IsCmsAdmin);
        }

        public void Dispose()
        {
            dbCtx.Dispose();
        }

        private int? FindRank(int userId, int machineId)
        {
            return dbCtx.MachinesUsers.Where(x => x.UserId == userId && x.MachineId == machineId)
                .Select(x => (int?)x.Role.Rank).FirstOrDefault();
        }
    }
}
