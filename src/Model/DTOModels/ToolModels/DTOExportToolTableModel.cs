using Step.Model.DatabaseModels;
using System.Collections.Generic;

namespace Step.Model.DTOModels.ToolModels
{
    // The whole tool table, as imported into a new database.
    public class DTOExportToolTableModel
    {
        public List<DbNcToolModel> Tools { get; set; } = new List<DbNcToolModel>();
        public List<DbNcFamilyModel> Families { get; set; } = new List<DbNcFamilyModel>();
        public List<DbNcShankModel> Shanks { get; set; } = new List<DbNcShankModel>();
    }
}
