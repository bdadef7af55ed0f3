using CMS_CORE_Library;
using Step.Config;
using Step.Database;
using Step.Database.Controllers;
using Step.Model.ConfigModels;
using Step.NC;
using System;
using System.IO;
using System.Text.Json;
using Xunit;

// The settings and the queues are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Step.Tests
{
    // Each test gets a fresh SQLite file, the shipped settings, empty queues and a connected DEMO control,
    // joined as the program joins them: through the adapter's own constructor and Connect.
    public abstract class AdapterTestBase<T> : IDisposable where T : NcAdapter, new()
    {
        protected readonly T adapter;
        protected readonly string databaseFile = Path.Combine(Path.GetTempPath(), "step-test-" + Guid.NewGuid().ToString("N") + ".db");

        protected AdapterTestBase() : this("DEMO")
        {
        }

        protected AdapterTestBase(string vendor)
        {
            ServerConfig.NcConfig = JsonSerializer.Deserialize<NcConfigModel>(ShippedSettings.NcConfig);
            ServerConfig.ToolManagerConfig = JsonSerializer.Deserialize<ToolManagerConfigModel>(ShippedSettings.ToolManagerConfig);
            ServerConfig.NcConfig.NcVendor = vendor;
            ServerConfig.DatabaseConfig.FileName = databaseFile;
            QueueController.PartProgramQueue.Clear();
            QueueController.QueueRunningIndexes.Clear();
            adapter = new T();
            Assert.False(adapter.Connect().IsError());
        }

        // Rows put straight into the database, as the other parts of the server would have stored them.
        protected static void Save(params object[] rows)
        {
            using (var ctx = new StepDbContext())
            {
                foreach (object row in rows)
                    ctx.Set(row.GetType()).Add(row);
                ctx.SaveChanges();
            }
        }

        // The control's memory, which the tests fill as the device would hold it.
        protected Nc Nc => adapter.numericalControl;

        public void Dispose()
        {
            adapter.Disconnect();
            File.Delete(databaseFile);
        }
    }

    // The settings as shipped, taken once for every test class (a static of the generic class would be
    // taken again, after other classes' changes, for each adapter type).
    internal static class ShippedSettings
    {
        public static readonly string NcConfig = JsonSerializer.Serialize(ServerConfig.NcConfig);
        public static readonly string ToolManagerConfig = JsonSerializer.Serialize(ServerConfig.ToolManagerConfig);
    }
}
