using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Step.Model.ConfigModels;

namespace Step.Config
{
    // The server's settings, loaded once from config.json in the application's folder.
    public static class ServerConfig
    {
        public static NcConfigModel NcConfig { get; set; }
        public static MachineConfigModel MachineConfig { get; set; }
        public static DatabaseConfigModel DatabaseConfig { get; set; }
        public static ToolManagerConfigModel ToolManagerConfig { get; set; }
        public static List<InitialAlarmConfigModel> InitialAlarmsConfig { get; set; }
        public static List<SoftKeyConfigModel> SoftKeysConfig { get; set; }
        public static List<NcSoftKeyConfigModel> NcSoftKeysConfig { get; set; }
        public static List<InputOperatorConfigModel> InputsOperatorConfig { get; set; }

        static ServerConfig()
        {
            // Settings are read once, on first use of any property, into static properties that
            // later code can replace. config.json is looked for beside the application, not in the
            // working directory. A missing file is parsed as "{}" so every section gets a default
            // instance. Malformed JSON throws inside the static constructor, so the first access
            // fails with a TypeInitializationException.
            string path = Path.Combine(AppContext.BaseDirectory, "config.json");
            // Case-insensitive member names apply inside each section; the section names
            // themselves are matched in Section.
            JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // Enum values may be written as their names as well as numbers.
            options.Converters.Add(new JsonStringEnumConverter());
            // Without the file every section is empty.
            using (JsonDocument document = JsonDocument.Parse(File.Exists(path) ? File.ReadAllText(path) : "{}"))
            {
                JsonElement root = document.RootElement;
                // The section key is the property name, so a top-level "ncconfig" or "NCCONFIG"
                // fills NcConfig.
                NcConfig = Section<NcConfigModel>(root, nameof(NcConfig), options);
                MachineConfig = Section<MachineConfigModel>(root, nameof(MachineConfig), options);
                DatabaseConfig = Section<DatabaseConfigModel>(root, nameof(DatabaseConfig), options);
                ToolManagerConfig = Section<ToolManagerConfigModel>(root, nameof(ToolManagerConfig), options);
                InitialAlarmsConfig = Section<List<InitialAlarmConfigModel>>(root, nameof(InitialAlarmsConfig), options);
                SoftKeysConfig = Section<List<SoftKeyConfigModel>>(root, nameof(SoftKeysConfig), options);
                NcSoftKeysConfig = Section<List<NcSoftKeyConfigModel>>(root, nameof(NcSoftKeysConfig), options);
                InputsOperatorConfig = Section<List<InputOperatorConfigModel>>(root, nameof(InputsOperatorConfig), options);
            }
        }

        // A section by name (any case); a missing or null section is an empty one.
        private static T Section<T>(JsonElement root, string name, JsonSerializerOptions options) where T : new()
        {
            // EnumerateObject throws when the root is not a JSON object, for example an array.
            foreach (JsonProperty property in root.EnumerateObject())
            {
                // With duplicate keys that differ only in case, the first one in the file wins.
                if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                    return property.Value.Deserialize<T>(options) ?? new T();
            }
            return new T();
        }
    }
}
