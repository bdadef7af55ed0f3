/*
 * Holds the custom offset fields keyed by id; empty when the config gives none.
 */
using System.Collections.Generic;

namespace Step.Model.ConfigModels
{
    public class EdgesConfigurationModel
    {
        public Dictionary<int, CustomFieldConfiguration> OffsetCustomFields { get; set; } = new Dictionary<int, CustomFieldConfiguration>();
    }
}
