using Step.Config;
using Step.Model.DatabaseModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using System.IO;

namespace Step.Database
{
    /// <summary>
    /// An EF6 context over the SQLite file named in DatabaseConfig. Each instance opens its own
    /// connection and owns it, so disposing the context closes it. The schema comes from
    /// schema.sql, not from EF. Table names are not pluralized.
    /// </summary>
    [DbConfigurationType(typeof(StepDbConfiguration))]
    public class StepDbContext : DbContext
    {
        // Database files whose tables were already created by this process.
        private static readonly HashSet<string> preparedFiles = new HashSet<string>();

        static StepDbContext()
        {
            // A null initializer stops EF from trying to create or check the database itself.
            System.Data.Entity.Database.SetInitializer<StepDbContext>(null);
        }

        /// <summary>
        /// Passing true gives the context ownership of the connection, so Dispose releases it.
        /// </summary>
        public StepDbContext()
            : base(OpenConnection(), true)
        {
        }

        public DbSet<DbNcToolModel> Tools { get; set; }
        public DbSet<DbNcShankModel> Shanks { get; set; }
        public DbSet<DbNcFamilyModel> Families { get; set; }
        public DbSet<DbNcMagazinePositionModel> MagazinePositions { get; set; }
        public DbSet<DbMaintenanceModel> Maintenances { get; set; }
        public DbSet<DbPerformedMaintenanceModel> PerformedMaintenances { get; set; }
        public DbSet<DbMachineUserModel> MachinesUsers { get; set; }
        public DbSet<DbFunctionalityModel> Functionalities { get; set; }
        public DbSet<DbQueueItemModel> QueueItems { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        // The SQLite EF6 provider cannot create tables, so schema.sql (CREATE TABLE IF NOT EXISTS)
        // runs before the first context on each database file (again if the file was deleted).
        private static SQLiteConnection OpenConnection()
        {
            string fileName = ServerConfig.DatabaseConfig.FileName;
            if (!Path.IsPathRooted(fileName))
                fileName = Path.Combine(AppContext.BaseDirectory, fileName);
            // A full path makes equal files share one preparedFiles entry: "data.db" and
            // "./data.db" both resolve to the same key.
            fileName = Path.GetFullPath(fileName);

            SQLiteConnection connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = fileName }.ToString());
            // The lock keeps two contexts created at once from running the schema script on the
            // same file together.
            lock (preparedFiles)
            {
                // The script runs again when the file is gone, because opening a missing file
                // yields an empty one.
                if (!preparedFiles.Contains(fileName) || !File.Exists(fileName))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"));
                        command.ExecuteNonQuery();
                    }
                    // Closed again so EF opens the connection itself when it first needs it.
                    connection.Close();
                    // The file is recorded only after the script succeeded; if it throws, the next
                    // context retries.
                    preparedFiles.Add(fileName);
                }
            }
            return connection;
        }
    }
}
