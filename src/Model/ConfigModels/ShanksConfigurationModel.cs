/*
 * Holds the shank table's field list, which starts empty rather than null.
 */
using System.Collections.Generic;

namespace Step.Model.ConfigModels
{
    public class ShanksConfigurationModel
    {
        public List<FieldConfigurationModel> ShankConfiguration { get; set; } = new List<FieldConfigurationModel>();
    }
}
