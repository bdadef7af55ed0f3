/*
 * Holds the family table's field lists, one editable and one read-only, and each starts empty.
 */
using System.Collections.Generic;

namespace Step.Model.ConfigModels
{
    public class FamiliesConfigurationModel
    {
        public List<FieldConfigurationModel> FamilyConfiguration { get; set; } = new List<FieldConfigurationModel>();
        public List<FieldConfigurationModel> FamilyReadOnlyConfiguration { get; set; } = new List<FieldConfigurationModel>();
    }
}
