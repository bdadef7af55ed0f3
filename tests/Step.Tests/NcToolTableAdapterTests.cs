/*
 * Tests NcToolTableAdapter, which keeps tools, shanks, families, offsets and magazine positions in
 * the StepDbContext tables and sends the relevant part of them to the shared Nc state. Tests seed
 * rows and Nc values, call the adapter, then read rows through fresh contexts and inspect the Nc
 * lists, flags and magazine blocks. The family, shank and offset options decide whether tools
 * share those records or each tool gets its own. Two tests break the link to Nc before or during
 * an edit and check that the database changes roll back and Nc's earlier tables come back.
 */
using CMS_CORE_Library;
using CMS_CORE_Library.Models;
using Step.Config;
using Step.Database;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels.ToolModels;
using Step.NC;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Linq;
using Xunit;
using static CMS_CORE_Library.DataStructures;

namespace Step.Tests
{
    public class NcToolTableAdapterTests : AdapterTestBase<NcToolTableAdapter>
    {
        /// <summary>
        /// Looks a row up by its primary key in a new context, so assertions see what was saved
        /// rather than a cached entity.
        /// </summary>
        private static T Row<T>(params object[] key) where T : class
        {
            using (var ctx = new StepDbContext())
                return ctx.Set<T>().Find(key);
        }

        private static DbNcToolModel Tool(short id) => Row<DbNcToolModel>(id);
        private static DbNcShankModel Shank(short id) => Row<DbNcShankModel>(id);
        private static DbNcFamilyModel Family(short id) => Row<DbNcFamilyModel>(id);

        /// <summary>
        /// Passes the error's message to the assertion so a failure shows why the adapter refused.
        /// </summary>
        private static void Ok(CmsError err) => Assert.False(err.IsError(), err.message);

        /// <summary>
        /// Compares codes only, since messages may vary.
        /// </summary>
        private static void Fails(CmsError expected, CmsError err) => Assert.Equal(expected.errorCode, err.errorCode);

        private static readonly CmsError Occupied = MAGAZINE_POSITION_OCCUPIED_ERROR;

        /// <summary>
        /// Builds a magazine description; most tests use a straight magazine unless the type is
        /// given.
        /// </summary>
        private static NcMagazineConfigModel Magazine(int id, int positions, NC_MAGAZINE_TYPE type = NC_MAGAZINE_TYPE.STRAIGHT)
            => new NcMagazineConfigModel { Id = id, MaxPositions = positions, Type = type };

        // Straight magazine 1 (10 positions) holds shank 1 at 5 with tool 1 (family 1, sizes 2/2);
        // shank 2 with tool 2 (family 2: left 2, right 4) is off the magazines.
        private void MountedTable()
        {
            Nc.MagazineConfig.Add(Magazine(1, 10));
            // Offsets 1–3 have lengths 10, 20 and 30, so a tool's offset length in a result shows
            // which offset id it was linked to.
            Nc.Offsets[1] = new OffsetModel { Id = 1, Length = 10 };
            Nc.Offsets[2] = new OffsetModel { Id = 2, Length = 20 };
            Nc.Offsets[3] = new OffsetModel { Id = 3, Length = 30 };
            Save(new DbNcFamilyModel { FamilyId = 1, Name = "f1", LeftSize = 2, RightSize = 2 },
                new DbNcFamilyModel { FamilyId = 2, Name = "f2", LeftSize = 2, RightSize = 4 },
                new DbNcShankModel { ShankId = 1, MagazineId = 1, PositionId = 5 },
                new DbNcShankModel { ShankId = 2 },
                new DbNcToolModel { ToolId = 1, Name = "t1", FamilyId = 1, ShankId = 1, OffsetId1 = 1 },
                new DbNcToolModel { ToolId = 2, Name = "t2", FamilyId = 2, ShankId = 2, OffsetId1 = 2 });
        }

        [Fact]
        public void SetupNcToolManager()
        {
            // Magazine 1 has 3 positions and magazine 2 has 2, which the setup turns into 5
            // position rows, 1.1 to 2.2.
            Nc.MagazineConfig.AddRange(new[] { Magazine(1, 3), Magazine(2, 2, NC_MAGAZINE_TYPE.CIRCULAR) });
            // The families' names from Nc are not kept: the stored and resent families are named
            // Fam plus their id.
            Nc.NcFamilies.AddRange(new[] { new NcFamilyModel { FamilyId = 7, Name = "x" }, new NcFamilyModel { FamilyId = 8, Name = "y" } });
            Nc.NcShanks.AddRange(new[] { new NcShankModel { ShankId = 1, MagazineId = 1, PositionId = 3 }, new NcShankModel { ShankId = 2, MagazineId = 2, PositionId = 1 } });
            Nc.NcTools.AddRange(new[] { new NcToolModel { ToolId = 1, Name = "a", FamilyId = 7, ShankId = 1, OffsetId1 = 4 }, new NcToolModel { ToolId = 2, Name = "b", FamilyId = 8, ShankId = 2 } });
            // A blocked magazine before setup checks that setup frees the blocks when it finishes.
            Nc.MagazineBlocks.Add(2);
            ServerConfig.ToolManagerConfig.GammaOpt = true;

            Ok(adapter.SetupNcToolManager());

            using (var ctx = new StepDbContext())
            {
                // Positions are ordered as strings after loading, since the composite key is not
                // sorted by the query.
                Assert.Equal(new[] { "1.1", "1.2", "1.3", "2.1", "2.2" }, ctx.MagazinePositions.ToList().Select(x => x.MagazineId + "." + x.PositionId).OrderBy(x => x));
                Assert.Equal(new[] { "Fam7", "Fam8" }, ctx.Families.OrderBy(x => x.FamilyId).Select(x => x.Name));
                Assert.Equal(new[] { "a", "b" }, ctx.Tools.OrderBy(x => x.ToolId).Select(x => x.Name));
            }
            // GammaOpt comes from the configuration set above; FamilyOpt is expected on as well.
            Assert.True(Nc.ToolManagerOptions.GammaOpt && Nc.ToolManagerOptions.FamilyOpt);
            // the lock restored: magazines freed and the new table sent
            Assert.Empty(Nc.MagazineBlocks);
            Assert.Equal(5, Nc.NcMagazinePositions.Count);
            Assert.Equal(new[] { "Fam7", "Fam8" }, Nc.NcFamilies.Select(x => x.Name));
        }

        [Fact]
        public void SetupNcToolManager_ChecksToolIdsAgainstTheOptionsOff()
        {
            var opt = ServerConfig.ToolManagerConfig;
            Nc.MagazineConfig.Add(Magazine(1, 10));
            // Tool 9 exists only in Nc; because the database already holds rows, setup does not
            // import it.
            Nc.NcTools.Add(new NcToolModel { ToolId = 9 });
            Save(new DbNcMagazinePositionModel { MagazineId = 1, PositionId = 1 },
                new DbNcToolModel { ToolId = 1, FamilyId = 1, ShankId = 1, OffsetId1 = 1 });
            // Tool 1 points to family 1, shank 1 and offset 1, matching its own id, so it passes
            // with every option off.
            opt.FamilyOpt = opt.ShankOpt = opt.OffsetOpt = false;
            Ok(adapter.SetupNcToolManager());

            // Tool 2 points to family 3, shank 4 and offset 5, none matching its id, so each
            // option must be on before setup accepts it.
            Save(new DbNcToolModel { ToolId = 2, FamilyId = 3, ShankId = 4, OffsetId1 = 5 });
            // The block added here stays through each failed setup and is cleared only by the one
            // that succeeds.
            Nc.MagazineBlocks.Add(1);
            Fails(OPTION_NOT_CONSISTENT_ERROR, adapter.SetupNcToolManager());
            opt.FamilyOpt = true;
            Fails(OPTION_NOT_CONSISTENT_ERROR, adapter.SetupNcToolManager());
            opt.ShankOpt = true;
            Fails(OPTION_NOT_CONSISTENT_ERROR, adapter.SetupNcToolManager());
            Assert.Equal(new[] { 1 }, Nc.MagazineBlocks);

            opt.OffsetOpt = true;
            Ok(adapter.SetupNcToolManager());
            Assert.Empty(Nc.MagazineBlocks);
            // the database was not new, so the control's stored tool 9 was not imported
            using (var ctx = new StepDbContext())
                Assert.Equal(new short[] { 1, 2 }, ctx.Tools.OrderBy(x => x.ToolId).Select(x => x.ToolId));
        }

        [Fact]
        public void Tools()
        {
            MountedTable();
            // Status and life values are passed through unchanged by GetUpdatedToolsData at the
            // end.
            Nc.UpdatedToolStatus = new Dictionary<int, byte> { [1] = 2, [2] = 0 };
            Nc.UpdatedToolLife = new Dictionary<int, uint> { [1] = 100, [2] = 5 };

            // The last argument is the new tool's id; offset 3 gives Offset1 a length of 30.
            Ok(adapter.AddTool(new DTONewNcToolModel { Name = "t3", FamilyId = 2, ShankId = 2, OffsetId1 = 3 }, out DTONcToolModel added, 3));
            Assert.Equal(30, added.Offset1.Length);
            var stored = Tool(3);
            Assert.Equal(("t3", (short?)2, (short?)2, (short?)3), (stored.Name, stored.FamilyId, stored.ShankId, stored.OffsetId1));

            // Offset 1 goes from 10 to 11, and the tool data read afterwards reflects the new
            // length.
            Ok(adapter.UpdateOffset(1, new OffsetModel { Length = 11 }));
            Ok(adapter.GetToolsData(true, out List<DTONcToolModel> tools));
            Assert.Equal(new[] { 1, 2, 3 }, tools.Select(x => x.Id).OrderBy(x => x));
            var t1 = tools.Single(x => x.Id == 1);
            // Tool 1's data joins its offset, its family name and its shank's magazine position 5.
            Assert.Equal((11.0, "f1", (int?)5), (t1.Offset1.Length, t1.Family.Name, t1.Shank.PositionId));
            Assert.Equal(20, tools.Single(x => x.Id == 2).Offset1.Length);

            // null and 0 are empty slots
            var dto = new DTONcToolModel();
            // OffsetId1 is left null and OffsetId2 is 0; both come back as no offset, while
            // OffsetId3 = 3 gives length 30.
            Ok(adapter.GetToolOffsets(new DbNcToolModel { ToolId = 9, OffsetId2 = 0, OffsetId3 = 3 }, ref dto));
            Assert.Null(dto.Offset1 ?? dto.Offset2);
            Assert.Equal(30, dto.Offset3.Length);

            Ok(adapter.UpdateTool(1, new DTONewNcToolModel { Name = "t1b", FamilyId = 1, ShankId = 1, OffsetId1 = 1 }, out DTONcToolModel updated, null));
            Assert.Equal(("t1b", 11.0), (updated.Name, updated.Offset1.Length));
            Assert.Equal("t1b", Tool(1).Name);
            // only tool 1's shank sits in a magazine
            Assert.Equal("t1b", Nc.NcTools.Single().Name);
            Assert.Equal("f1", Nc.NcFamilies.Single().Name);
            // The update takes the edit lock for sending and releases it afterwards.
            Assert.False(Nc.EditingData);

            // Arguments are tool 1, offset slot 2 and offset id 3; the slot is saved and resent to
            // Nc.
            Ok(adapter.UpdateToolOffsetId(1, 2, 3, out DTONcToolModel withOffset));
            Assert.Equal(30, withOffset.Offset2.Length);
            Assert.Equal((short?)3, Tool(1).OffsetId2);
            Assert.Equal((short?)3, Nc.NcTools.Single().OffsetId2);

            // stored is tool 3, read back after AddTool earlier.
            Ok(adapter.DeleteNcTool(stored));
            Assert.Null(Tool(3));
            // with the options on, the shank and the family stay for tool 2
            Assert.NotNull(Shank(2));
            Assert.NotNull(Family(2));

            Ok(adapter.GetUpdatedToolsData(out Dictionary<int, byte> status, out Dictionary<int, uint> lives));
            Assert.Equal(new Dictionary<int, byte> { [1] = 2, [2] = 0 }, status);
            Assert.Equal(new Dictionary<int, uint> { [1] = 100, [2] = 5 }, lives);
        }

        [Fact]
        public void Shanks()
        {
            MountedTable();
            var t2 = Tool(2);

            // Loading tool 2 into a shank id not yet stored creates shank 4 holding that tool.
            var loaded = adapter.LoadIntoShank(t2, 4);
            Assert.Equal(((short)4, "t2"), (loaded.ShankId, loaded.Tools.Single().Name));

            // Placing shank 4 on magazine 1 at position 8 sends it with shank 1.
            Ok(adapter.UpdateShank(4, new DTONewNcShankModel { MagazineId = 1, PositionId = 8 }, out _));
            Assert.Equal(8, Shank(4).PositionId);
            Assert.Equal(new[] { "1@5", "4@8" }, Nc.NcShanks.Select(x => x.ShankId + "@" + x.PositionId).OrderBy(x => x));

            // Shank 4 carries family 2 (reach 1 left, 2 right): at 2 it spans 1–4 and misses shank
            // 1 at 5; at 6 it spans 5–8 and covers position 5.
            Ok(adapter.CheckIfShankCanFit(1, 2, Shank(4)));
            Fails(Occupied, adapter.CheckIfShankCanFit(1, 6, Shank(4)));

            // The returned tool shows ShankId 0 while the stored row holds null.
            Assert.Equal(0, adapter.UnloadFromShank(t2).ShankId);
            Assert.Null(Tool(2).ShankId);

            // Deleting shank 1 keeps tool 1 but clears its ShankId, and shank 1 is no longer sent.
            Ok(adapter.DeleteNcShank(1));
            Assert.Null(Shank(1));
            Assert.Null(Tool(1).ShankId);
            Assert.Equal(4, Nc.NcShanks.Single().ShankId);
            // moved out of the magazine
            Ok(adapter.UpdateShank(4, new DTONewNcShankModel(), out _));
            Assert.Empty(Nc.NcShanks);
        }

        [Fact]
        public void Families()
        {
            MountedTable();

            // The new family takes the next free id, 3, after families 1 and 2.
            var added = adapter.AddFamily(new DTONcFamilyModel { Name = "f3", LeftSize = 1, RightSize = 3 });
            Assert.Equal(3, added.FamilyId);
            Assert.Equal(("f3", 3.0), (Family(3).Name, Family(3).RightSize));

            Ok(adapter.UpdateFamily(1, new DTONewNcFamilyModel { Name = "big", LeftSize = 4, RightSize = 6 }, out _));
            Assert.Equal(6, Family(1).RightSize);
            // family 2's tool is off the magazines, so only family 1 is sent
            var sent = Nc.NcFamilies.Single();
            Assert.Equal(("big", 4.0, 6.0), (sent.Name, sent.LeftSize, sent.RightSize));

            // With the options on, deleting a family clears the tools' FamilyId but keeps their
            // shanks.
            Ok(adapter.DeleteNcFamily(1));
            Assert.Null(Family(1));
            Assert.Null(Tool(1).FamilyId);
            Assert.NotNull(Shank(1));
            Assert.Empty(Nc.NcFamilies);
            // tool 1, still at 5, has no family now
            Ok(adapter.CheckIfShankCanFit(1, 7, Shank(2)));
        }

        [Fact]
        public void OptionsOff_GiveEachToolItsOwnFamilyShankAndOffset()
        {
            // ServerConfig.ToolManagerConfig is changed through this reference; the rest of the
            // test runs with all three options off.
            var opt = ServerConfig.ToolManagerConfig;
            opt.FamilyOpt = opt.ShankOpt = opt.OffsetOpt = false;
            MountedTable();

            // The family, shank and offset asked for are ignored: the tool gets family, shank and
            // offset 3, matching its own id 3.
            Ok(adapter.AddTool(new DTONewNcToolModel { Name = "t3", FamilyId = 1, ShankId = 1, OffsetId1 = 1 }, out DTONcToolModel added, 3));
            Assert.Equal((3, (short?)3, (short?)3, (short?)3), (added.Id, added.FamilyId, added.ShankId, added.OffsetId1));
            Assert.Equal(30, added.Offset1.Length);
            // The tool's own family is named after the tool.
            Assert.Equal("t3", Family(3).Name);
            Assert.Equal((short?)3, Tool(3).OffsetId1);

            Ok(adapter.UpdateShank(3, new DTONewNcShankModel { MagazineId = 1, PositionId = 8 }, out _));
            var edit = new DTONewNcToolWithFamilyModel { Name = "t3b", FamilyId = 3, LeftSize = 1, RightSize = 3 };
            // The same object is passed as the tool data and as the family data; the family takes
            // the new name and sizes, and is sent because shank 3 now sits on magazine 1.
            Ok(adapter.UpdateTool(3, edit, out _, edit));
            var own = Family(3);
            Assert.Equal(("t3b", 1.0, 3.0), (own.Name, own.LeftSize, own.RightSize));
            Assert.Equal(3.0, Nc.NcFamilies.Single(x => x.FamilyId == 3).RightSize);

            // With the options off, deleting the tool also deletes its own family and shank.
            Ok(adapter.DeleteNcTool(Tool(3)));
            Assert.Null(Family(3));
            Assert.Null(Shank(3));
            Assert.Equal(1, Nc.NcTools.Single().ToolId);
            Assert.Equal(1, Nc.NcShanks.Single().ShankId);
            Assert.Equal(1, Nc.NcFamilies.Single().FamilyId);

            // With the options off, deleting family 1 also deletes shank 1, and tool 1 loses its
            // ShankId.
            Ok(adapter.DeleteNcFamily(1));
            Assert.Null(Shank(1));
            Assert.Null(Tool(1).ShankId);
            Assert.Empty(Nc.NcFamilies);
        }

        [Fact]
        public void CheckIfShankCanFit_StraightMagazine()
        {
            MountedTable();
            // Tool 3 at position 10, the last place of the 10-position magazine, tests the far end
            // of a straight magazine.
            Save(new DbNcShankModel { ShankId = 3, MagazineId = 1, PositionId = 10 }, new DbNcToolModel { ToolId = 3, FamilyId = 1, ShankId = 3 });
            // shank 2 reaches 1 position to the left and 2 to the right; tool 1 at 5 reaches 1 each side
            var shank = Shank(2);

            // At 3, 5 and 6 the shank's span (2–5, 4–7, 5–8) covers shank 1 at 5; at 7 it spans
            // 6–9 and is accepted, although tool 1 reaches 6.
            Fails(Occupied, adapter.CheckIfShankCanFit(1, 3, shank));
            Fails(Occupied, adapter.CheckIfShankCanFit(1, 5, shank));
            Fails(Occupied, adapter.CheckIfShankCanFit(1, 6, shank));
            Ok(adapter.CheckIfShankCanFit(1, 7, shank));
            // no wrap-around from tool 3 at 10 on a straight magazine
            Ok(adapter.CheckIfShankCanFit(1, 1, shank));
            // Magazine 9 is not configured, so the check refuses it with incorrect parameters
            // instead of occupied.
            Fails(INCORRECT_PARAMETERS_ERROR, adapter.CheckIfShankCanFit(9, 2, shank));
        }

        [Fact]
        public void CheckIfShankCanFit_CircularMagazine()
        {
            MountedTable();
            Nc.MagazineConfig.AddRange(new[] { Magazine(2, 12, NC_MAGAZINE_TYPE.CIRCULAR), Magazine(3, 12, NC_MAGAZINE_TYPE.CIRCULAR) });
            // Tool 3 at 12 on magazine 2 and tool 4 at 1 on magazine 3 sit on either side of the
            // wrap point of a 12-place ring.
            Save(new DbNcShankModel { ShankId = 3, MagazineId = 2, PositionId = 12 }, new DbNcToolModel { ToolId = 3, FamilyId = 1, ShankId = 3 },
                new DbNcShankModel { ShankId = 4, MagazineId = 3, PositionId = 1 }, new DbNcToolModel { ToolId = 4, FamilyId = 1, ShankId = 4 });
            var shank = Shank(2);

            // At 1 the shank's left reach wraps to 12, where tool 3 sits; at 3 it spans 2–5 and is
            // clear.
            Fails(Occupied, adapter.CheckIfShankCanFit(2, 1, shank));
            Ok(adapter.CheckIfShankCanFit(2, 3, shank));
            // At 12 the right reach wraps to 2 and covers tool 4 at 1; at 10 it spans 9–12 and is
            // clear.
            Fails(Occupied, adapter.CheckIfShankCanFit(3, 12, shank));
            Ok(adapter.CheckIfShankCanFit(3, 10, shank));
        }

        [Fact]
        public void ControlRefusingTheLock_RollsTheDatabaseBack()
        {
            // ShankOpt off makes DeleteNcTool and DeleteNcFamily also touch shanks, so more of the
            // rows are rolled back.
            ServerConfig.ToolManagerConfig.ShankOpt = false;
            MountedTable();
            // A marker family in Nc: if anything were sent it would be replaced.
            Nc.NcFamilies.Add(new NcFamilyModel { FamilyId = 1, Name = "held" });
            // Disconnected before any call, each edit fails with not-connected and leaves the rows
            // and Nc as they were.
            Nc.NC_Disconnect();

            Fails(NOT_CONNECTED_ERROR, adapter.UpdateFamily(1, new DTONewNcFamilyModel { Name = "big" }, out _));
            Fails(NOT_CONNECTED_ERROR, adapter.UpdateShank(1, new DTONewNcShankModel { MagazineId = 1, PositionId = 9 }, out _));
            Fails(NOT_CONNECTED_ERROR, adapter.DeleteNcShank(1));
            Fails(NOT_CONNECTED_ERROR, adapter.DeleteNcTool(Tool(1)));
            Fails(NOT_CONNECTED_ERROR, adapter.DeleteNcFamily(1));

            Assert.Equal("f1", Family(1).Name);
            Assert.Equal(5, Shank(1).PositionId);
            Assert.Equal((short?)1, Tool(1).ShankId);
            Assert.Equal("held", Nc.NcFamilies.Single().Name);
        }

        [Fact]
        public void ControlDroppingAfterTheLock_RestoresItsBackup()
        {
            MountedTable();
            // Position 1.1 is the row the magazine-position edit below works on.
            Save(new DbNcMagazinePositionModel { MagazineId = 1, PositionId = 1 });
            var held = new List<NcFamilyModel> { new NcFamilyModel { FamilyId = 1, Name = "held" } };
            // The same list object is kept so the Drop condition can detect when the adapter
            // replaces Nc.NcFamilies.
            Nc.NcFamilies = held;
            var dropper = new Dropper(Nc);
            // The interceptor is global to Entity Framework; the finally below removes it so other
            // tests are not affected.
            DbInterception.Add(dropper);
            try
            {
                // the link drops after the families were sent, before the tools
                dropper.Drop = () => Nc.EditingData && Nc.NcFamilies != held;
                Fails(NOT_CONNECTED_ERROR, adapter.UpdateTool(1, new DTONewNcToolModel { Name = "t1b", FamilyId = 1, ShankId = 1, OffsetId1 = 1 }, out _, null));
                // The failed update left tool 1's saved name unchanged, Nc's families returned to
                // the held list and the edit lock released.
                Assert.Equal("t1", Tool(1).Name);
                Assert.Equal("held", Nc.NcFamilies.Single().Name);
                Assert.False(Nc.EditingData);

                // Here the link drops at the first database command issued while the edit lock is
                // held.
                dropper.Drop = () => Nc.EditingData;
                Fails(NOT_CONNECTED_ERROR, adapter.UpdateToolOffsetId(1, 2, 3, out _));
                Assert.Null(Tool(1).OffsetId2);
                Fails(NOT_CONNECTED_ERROR, adapter.UpdateFamily(1, new DTONewNcFamilyModel { Name = "big" }, out _));
                Fails(NOT_CONNECTED_ERROR, adapter.DeleteNcFamily(1));
                Fails(NOT_CONNECTED_ERROR, adapter.UpdateMagazinePosition(new DbNcMagazinePositionModel { MagazineId = 1, PositionId = 1 },
                    new DTONcMagazinePositionModel { Disabled = true }, out _));
                Assert.Equal("f1", Family(1).Name);
                // The disabled flag was rolled back, and Nc's empty position list was restored as
                // it was before the edit.
                Assert.False(Row<DbNcMagazinePositionModel>(1, 1).Disabled);
                Assert.Equal("held", Nc.NcFamilies.Single().Name);
                Assert.Empty(Nc.NcMagazinePositions);
                Assert.False(Nc.EditingData);
            }
            finally
            {
                DbInterception.Remove(dropper);
            }
        }

        // Drops the control's link at a database command while Drop holds; back when the transaction rolls back.
        private sealed class Dropper : DbCommandInterceptor, IDbTransactionInterceptor
        {
            /// <summary>
            /// The Nc whose link is cut and restored.
            /// </summary>
            private readonly Nc nc;
            /// <summary>
            /// Checked before each intercepted command; a test replaces it to choose when the link
            /// drops.
            /// </summary>
            public Func<bool> Drop = () => false;

            public Dropper(Nc nc) => this.nc = nc;

            private void Check()
            {
                if (Drop())
                    nc.NC_Disconnect();
            }

            /// <summary>
            /// Runs before queries and before other commands, so the drop happens before the
            /// command reaches the database.
            /// </summary>
            public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> c) => Check();
            public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> c) => Check();
            /// <summary>
            /// Reconnecting before the rollback finishes lets the adapter send its backup after the
            /// failure.
            /// </summary>
            public void RollingBack(DbTransaction t, DbTransactionInterceptionContext c) => nc.NC_Connect();
            public void RolledBack(DbTransaction t, DbTransactionInterceptionContext c) { }
            public void ConnectionGetting(DbTransaction t, DbTransactionInterceptionContext<DbConnection> c) { }
            public void ConnectionGot(DbTransaction t, DbTransactionInterceptionContext<DbConnection> c) { }
            public void IsolationLevelGetting(DbTransaction t, DbTransactionInterceptionContext<IsolationLevel> c) { }
            public void IsolationLevelGot(DbTransaction t, DbTransactionInterceptionContext<IsolationLevel> c) { }
            public void Committing(DbTransaction t, DbTransactionInterceptionContext c) { }
            public void Committed(DbTransaction t, DbTransactionInterceptionContext c) { }
            public void Disposing(DbTransaction t, DbTransactionInterceptionContext c) { }
            public void Disposed(DbTransaction t, DbTransactionInterceptionContext c) { }
        }

        [Fact]
        public void Magazines()
        {
            Nc.MagazineConfig.AddRange(new[] { Magazine(1, 10), Magazine(2, 24, NC_MAGAZINE_TYPE.CIRCULAR) });
            // Magazine status is passed through unchanged by GetNcMagazineStatus at the end.
            Nc.MagazineStatus = new Dictionary<int, bool> { [1] = true, [2] = false };
            Save(new DbNcMagazinePositionModel { MagazineId = 1, PositionId = 1 }, new DbNcMagazinePositionModel { MagazineId = 1, PositionId = 2 });

            Ok(adapter.GetMagazineConfiguration(out List<NcMagazineConfigModel> config));
            Assert.Equal(new[] { "1:10:STRAIGHT", "2:24:CIRCULAR" }, config.Select(x => x.Id + ":" + x.MaxPositions + ":" + x.Type));

            // Disabling position 2 saves the row and sends magazine 1's two positions, in which
            // only position 2 is disabled with type 1.
            Ok(adapter.UpdateMagazinePosition(new DbNcMagazinePositionModel { MagazineId = 1, PositionId = 2 },
                new DTONcMagazinePositionModel { Disabled = true, Type = 1 }, out DTONcMagazinePositionModel position));
            Assert.Equal((2, true, (byte)1), (position.PositionId, position.Disabled, position.Type));
            Assert.True(Row<DbNcMagazinePositionModel>(1, 2).Disabled);
            Assert.Equal(new[] { "1:False:0", "2:True:1" }, Nc.NcMagazinePositions.Select(x => x.PositionId + ":" + x.Disabled + ":" + x.Type));

            Ok(adapter.GetNcMagazineStatus(out Dictionary<int, bool> status));
            Assert.Equal(new Dictionary<int, bool> { [1] = true, [2] = false }, status);
        }

        [Fact]
        public void EditingAndSending()
        {
            MountedTable();
            // Position 6 is stored disabled; the full send below must carry that flag.
            Save(new DbNcMagazinePositionModel { MagazineId = 1, PositionId = 5 }, new DbNcMagazinePositionModel { MagazineId = 1, PositionId = 6, Disabled = true });

            Ok(adapter.StartEditData());
            Assert.True(Nc.EditingData);
            Ok(adapter.StopEditData());
            Assert.False(Nc.EditingData);

            // only shank 1 sits in a magazine, so only its tool and that tool's family go with it
            Ok(adapter.UpdateNcToolTable());
            Assert.Equal(1, Nc.NcShanks.Single().ShankId);
            Assert.Equal(1, Nc.NcTools.Single().ToolId);
            Assert.Equal(1, Nc.NcFamilies.Single().FamilyId);
            Assert.Equal(new[] { false, true }, Nc.NcMagazinePositions.Select(x => x.Disabled));

            // Clearing Nc's tools first shows UpdateNcTools sends them again.
            Nc.NcTools.Clear();
            Ok(adapter.UpdateNcTools());
            Assert.Equal("t1", Nc.NcTools.Single().Name);

            // Editing magazine 1's tooling blocks it; stopping unblocks it and sends the shanks
            // again, shank 1 at 5.
            Ok(adapter.StartEditTooling(1));
            Assert.Equal(new[] { 1 }, Nc.MagazineBlocks);
            Nc.NcShanks.Clear();
            Ok(adapter.StopEditTooling(1));
            Assert.Empty(Nc.MagazineBlocks);
            Assert.Equal(5, Nc.NcShanks.Single().PositionId);

            // A block and an empty family list stand in for a held lock; restoring clears the
            // block and sends the families again.
            Nc.MagazineBlocks.Add(1);
            Nc.NcFamilies.Clear();
            Ok(adapter.RestoreTableLock());
            Assert.Empty(Nc.MagazineBlocks);
            Assert.Equal("f1", Nc.NcFamilies.Single().Name);

            // WriteOption copies the configured options to Nc; OffsetOpt, not changed here, reads
            // true.
            ServerConfig.ToolManagerConfig.TcpOpt = false;
            ServerConfig.ToolManagerConfig.ReviveOpt = true;
            Ok(adapter.WriteOption());
            Assert.Equal((false, true, true), (Nc.ToolManagerOptions.TcpOpt, Nc.ToolManagerOptions.ReviveOpt, Nc.ToolManagerOptions.OffsetOpt));
        }

        [Fact]
        public void AssistedToolingAndMoves()
        {
            MountedTable();

            // The read-back data reports magazine 1, position 5 and the UNLOAD action.
            Ok(adapter.StartAssistedToolingProcedure(1, 1, 1, 1, 5, ASSISTED_TOOLING_ACTION.UNLOAD));
            // Completion is set directly on Nc, as the assisted procedure would report it.
            Nc.AssistedTooling.Completed = true;
            Ok(adapter.ReadAssistedToolingProcedure(out DTOAssistedToolingEndValueModel data));
            Assert.Equal(("UNLOAD", (ushort)1, (ushort)5, true), (data.Action, data.MagazineId, data.PositionId, data.Completed));
            // Terminating with the table flag clears the procedure's tool and sends tool 1, the
            // only tool on a magazine.
            Ok(adapter.TerminateAssistedProcedure(1, true));
            Assert.Equal(0, Nc.AssistedTooling.ToolId);
            Assert.Equal(1, Nc.NcTools.Single().ToolId);

            Nc.ToolMovement = new MovementBetweenMagazinesModel { ToolId = 1, SourceMagazineId = 1, SourcePositionId = 5, DestinationMagazineId = 2, DestinationPositionId = 3 };
            Ok(adapter.ReadMovementBetweenMagazines(out DTOMovementBetweenMagazinesModel move));
            Assert.Equal((1, 1, 5, 2, 3), (move.ToolId, move.SourceMagazineId, move.SourcePositionId, move.DestinationMagazineId, move.DestinationPositionId));
            // The response is passed to Nc and the movement's tool is cleared.
            Ok(adapter.TerminateMovementProcedure(MOVEMENT_RESPONSE.ABORTED));
            Assert.Equal(MOVEMENT_RESPONSE.ABORTED, Nc.MovementResponse);
            Assert.Equal(0, Nc.ToolMovement.ToolId);
        }

        [Fact]
        public void TerminateAssistedProcedure_SendsTheTableOnlyWhenAsked()
        {
            MountedTable();
            Ok(adapter.StartAssistedToolingProcedure(2, 2, 2, 1, 3, ASSISTED_TOOLING_ACTION.LOAD));

            // Tool 7 is not stored, so the call answers not-found and the running procedure keeps
            // tool 2.
            Fails(NOT_FOUND_ERROR, adapter.TerminateAssistedProcedure(7, true));
            Assert.Equal(2, Nc.AssistedTooling.ToolId);

            // With the flag false the procedure ends without sending tools, so Nc's tool list
            // stays empty.
            Ok(adapter.TerminateAssistedProcedure(1, false));
            Assert.Equal(0, Nc.AssistedTooling.ToolId);
            Assert.Empty(Nc.NcTools);
        }

        [Fact]
        public void SelfAdaptivePath()
        {
            Nc.AdaptivePathStep = 30;
            Ok(adapter.GetSelfAdaptiveStep(out DTOSelfAdaptiveModel step));
            Assert.Equal(30, step.Step);

            Ok(adapter.SetSelfAdaptiveStep(new DTOSelfAdaptiveModel { Step = 45 }));
            Assert.Equal(45, Nc.AdaptivePathStep);
            // A step above 100 is stored as 100; 45 is kept as given.
            Ok(adapter.SetSelfAdaptiveStep(new DTOSelfAdaptiveModel { Step = 150 }));
            Assert.Equal(100, Nc.AdaptivePathStep);
        }
    }
}
