/*
 * Identifies an expired maintenance by id and title, with its expiration date and CreatedByCms
 * flag.
 */
using System;

namespace Step.Model.DTOModels.MaintenanceModels
{
    public class DTOExpiredMaintenanceModel
    {
        public int Id { get; set; }
        public DateTime ExpirationDate { get; set; }
        public bool CreatedByCms { get; set; }
        public string Title { get; set; }
    }
}
