/*
 * Pairs the stored functionalities that have a PLC function id, in FunctionalityId order, with the
 * function list the control reports. Each result copies the Active flag of its match. Each
 * instance owns one database context and releases it in Dispose.
 */
using CMS_CORE_Library.Models;
using Step.Model.DTOModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Step.Database.Controllers
{
    public class FunctionsAccessController : IDisposable
    {
        private readonly StepDbContext dbCtx = new StepDbContext();

        // The stored functionalities mapped to a PLC function the control reports, each active when
        // the PLC enables that function.
        public List<DTORuntimeFunctionalityModel> GetFunctionsMappedWithPlc(List<FunctionalityModel> plcFunctions)
        {
            List<DTORuntimeFunctionalityModel> result = new List<DTORuntimeFunctionalityModel>();
            // ToList loads the rows first, so the lookup into plcFunctions runs in memory rather
            // than being translated to SQL.
            foreach (var functionality in dbCtx.Functionalities.Where(x => x.PlcFunctionId != null).OrderBy(x => x.FunctionalityId).ToList())
            {
                // The first entry with that Id wins; a stored functionality whose PLC function is
                // not reported is left out.
                int index = plcFunctions.FindIndex(x => x.Id == functionality.PlcFunctionId);
                if (index < 0)
                    continue;
                result.Add(new DTORuntimeFunctionalityModel
                {
                    Id = functionality.FunctionalityId,
                    Name = functionality.Name,
                    Active = plcFunctions[index].Active
                });
            }
            return result;
        }

        public void Dispose()
        {
            dbCtx.Dispose();
        }
    }
}
