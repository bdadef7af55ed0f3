/*
 * Converts the control library's tool table configuration into the client's model. Each list of
 * ToolFieldModel becomes a fresh list of FieldConfigurationModel through Fields. The custom offset
 * fields become a dictionary of CustomFieldConfiguration, and the option flags are copied one by
 * one. The parameterless constructor keeps only the member initializers.
 */
using System.Collections.Generic;
using System.Linq;
using CMS_CORE_Library.Models;

namespace Step.Model.ConfigModels
{
    // The tool table's configuration as the client sees it, built from the control's configuration.
    public class ToolTableConfigurationModel
    {
        public List<SiemensMagazineConfigModel> Magazines { get; set; } = new List<SiemensMagazineConfigModel>();
        public List<FieldConfigurationModel> ToolsConfiguration { get; set; } = new List<FieldConfigurationModel>();
        public FamiliesConfigurationModel FamiliesConfiguration { get; set; } = new FamiliesConfigurationModel();
        public ShanksConfigurationModel ShanksConfiguration { get; set; } = new ShanksConfigurationModel();
        public List<FieldConfigurationModel> MagazinePosConfiguration { get; set; } = new List<FieldConfigurationModel>();
        public EdgesConfigurationModel EdgesConfiguration { get; set; } = new EdgesConfigurationModel();
        public bool RadiusMetricType { get; set; }
        public bool SelfAdaptivePathOptionActive { get; set; }
        public bool FamilyOptionActive { get; set; }
        public bool MultitoolOptionActive { get; set; }
        public bool OffsetOptionActive { get; set; }
        public bool LifeOption { get; set; }
        public bool SiemensBallufOption { get; set; }

        /// <summary>
        /// Every list and nested model keeps its initializer, so none of them starts null.
        /// </summary>
        public ToolTableConfigurationModel()
        {
        }

        // Copies the whole configuration; the magazines stay the control's own objects.
        public ToolTableConfigurationModel(ToolTableConfiguration config)
        {
            // This is a new list, so adding or removing entries here leaves config.Magazines as it
            // was.
            Magazines = new List<SiemensMagazineConfigModel>(config.Magazines);
            ToolsConfiguration = Fields(config.ToolsConfiguration);
            FamiliesConfiguration = new FamiliesConfigurationModel
            {
                FamilyConfiguration = Fields(config.FamilyConfiguration),
                FamilyReadOnlyConfiguration = Fields(config.FamilyReadOnlyConfiguration)
            };
            ShanksConfiguration = new ShanksConfigurationModel { ShankConfiguration = Fields(config.ShankConfiguration) };
            MagazinePosConfiguration = Fields(config.MagazinePosConfiguration);
            // Each entry keeps its key, and its PlcId and Type go into a new
            // CustomFieldConfiguration. ToDictionary throws if config.OffsetCustomFields is null.
            EdgesConfiguration = new EdgesConfigurationModel
            {
                OffsetCustomFields = config.OffsetCustomFields.ToDictionary(x => x.Key,
                    x => new CustomFieldConfiguration { plcId = x.Value.PlcId, type = x.Value.Type })
            };
            RadiusMetricType = config.RadiusMetricType;
            SelfAdaptivePathOptionActive = config.SelfAdaptivePathOptionActive;
            FamilyOptionActive = config.FamilyOptionActive;
            MultitoolOptionActive = config.MultitoolOptionActive;
            OffsetOptionActive = config.OffsetOptionActive;
            LifeOption = config.LifeOption;
            SiemensBallufOption = config.SiemensBallufOption;
        }

        /// <summary>
        /// Maps each control field to a new FieldConfigurationModel and keeps the input order. A
        /// null fields list makes Select throw.
        /// </summary>
        private static List<FieldConfigurationModel> Fields(List<ToolFieldModel> fields)
        {
            // SelectValues goes into a new dictionary, so changing one side does not reach the
            // other. A null SelectValues stays null.
            return fields.Select(x => new FieldConfigurationModel
            {
                Name = x.Name,
                Category = x.Category,
                SubCategory = x.SubCategory,
                SelectValues = x.SelectValues == null ? null : new Dictionary<int, string>(x.SelectValues)
            }).ToList();
        }
    }
}
