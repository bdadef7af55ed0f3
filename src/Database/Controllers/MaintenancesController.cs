/*
 * Reads maintenances and their performed records, and saves a new expiration date, through one
 * context that each instance owns and disposes.
 */
using Step.Model.DatabaseModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Step.Database.Controllers
{
    public class MaintenancesController : IDisposable
    {
        private readonly StepDbContext dbCtx = new StepDbContext();

        public List<DbMaintenanceModel> FindAll()
        {
            return dbCtx.Maintenances.ToList();
        }

        // The newest performed record of each maintenance, with its maintainer.
        public List<DbPerformedMaintenanceModel> FindLastPerformedMaintenances()
        {
            // ToList brings every record into memory before grouping. Ties on Date go to the
            // higher PerformedMaintenanceId: two records on the same day with ids 4 and 7 give 7.
            return dbCtx.PerformedMaintenances.Include(x => x.Maintainer).ToList()
                .GroupBy(x => x.MaintenanceId)
                .Select(g => g.OrderByDescending(x => x.Date).ThenByDescending(x => x.PerformedMaintenanceId).First())
                .ToList();
        }

        public void UpdateLastExpirationDate(int maintenanceId, DateTime lastExpirationDate)
        {
            DbMaintenanceModel maintenance = dbCtx.Maintenances.Find(maintenanceId);
            // An unknown id changes nothing and saves nothing.
            if (maintenance == null)
                return;
            maintenance.LastExpirationDate = lastExpirationDate;
            dbCtx.SaveChanges();
        }

        public void Dispose()
        {
            dbCtx.Dispose();
        }
    }
}
