/*
 * Tests SiemensToolTableAdapter against the fake control that AdapterTestBase exposes as Nc, and
 * the adapter it builds. Each test seeds Nc with tables, magazine actions or a tool-table
 * configuration, calls the adapter, and checks the out and ref models it returns. ToolTableConfigs
 * holds one shared control configuration and helpers that flatten results for comparison or flip
 * the server's tool-manager options. The three test classes use the default base, OSAI and
 * SIEMENS, and GetToolTableConfiguration filters fields, option flags and custom fields
 * differently in each. Within a test, calls run in sequence on one fake, so later reads see
 * earlier writes.
 */
using CMS_CORE_Library.Models;
using Step.Config;
using Step.Model.ConfigModels;
using Step.NC;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Step.Tests.ToolTableConfigs;

namespace Step.Tests
{
    /// <summary>
    /// Shared fixtures and helpers, imported with using static so tests can call Control(), Names()
    /// and the rest unqualified.
    /// </summary>
    internal static class ToolTableConfigs
    {
        /// <summary>
        /// Category and subcategory are what the filtering tests depend on; for example, "wear" is
        /// the only tool field with subcategory "offset" and the only one dropped under OSAI with
        /// all options on.
        /// </summary>
        private static ToolFieldModel F(string name, string category, string subCategory = null)
            => new ToolFieldModel { Name = name, Category = category, SubCategory = subCategory };

        private static SiemensMagazineConfigModel M(int id, bool assisted) => new SiemensMagazineConfigModel { Id = id, AssistedToolingIsActive = assisted };

        /// <summary>
        /// Returns a new object on each call, so no test can change another test's configuration
        /// through it. The magazine flags and custom field 7 (PlcId 70, "bool") are set to values
        /// the adapter doesn't produce itself, so assertions can tell whether a value came from the
        /// control or from the adapter.
        /// </summary>
        public static ToolTableConfiguration Control() => new ToolTableConfiguration
        {
            ToolsConfiguration = { F("name", "general"), F("toolTypeCode", "general"), F("shankId", "general"), F("familyId", "general"),
                F("multi", "shankType"), F("wear", "general", "offset"), F("coolant", "cooling"), F("dyn", "dynamicCompensation"),
                F("tcpX", "tcp"), F("chip", "balluf"), F("lifeTime", "general", "life") },
            FamilyConfiguration = { F("toolType", "general"), F("gammaAngle", "gamma") },
            FamilyReadOnlyConfiguration = { F("residual", "x", "stock"), F("reviveCount", "x", "revive") },
            ShankConfiguration = { F("positions", "general"), F("shankDim", "shankOpt") },
            MagazinePosConfiguration = { F("type", "general"), F("posKind", "magPos") },
            Magazines = { M(1, true), M(2, false), M(3, true) },
            OffsetCustomFields = { [7] = new CustomFieldModel { PlcId = 70, Type = "bool" } },
            SiemensBallufOption = true,
            SelfAdaptivePathOptionActive = true
        };

        /// <summary>
        /// Reduces a field list to its names in order, so filtering results can be compared as
        /// plain arrays.
        /// </summary>
        public static string[] Names(IEnumerable<FieldConfigurationModel> fields) => fields.Select(x => x.Name).ToArray();

        /// <summary>
        /// Formats each offset custom field as key:plcId:type; for example, key 7 with PlcId 70 and
        /// Type "bool" gives "7:70:bool".
        /// </summary>
        public static string[] CustomFields(ToolTableConfigurationModel config)
            => config.EdgesConfiguration.OffsetCustomFields.Select(x => x.Key + ":" + x.Value.plcId + ":" + x.Value.type).ToArray();

        /// <summary>
        /// Sets every bool property of the server's ToolManagerConfig to the same value through
        /// reflection. A new bool option added to ToolManagerConfigModel therefore changes these
        /// tests too. Options of other types, such as ToolMetricType, keep their value and must be
        /// set separately.
        /// </summary>
        public static void SetOptions(bool on)
        {
            foreach (var option in typeof(ToolManagerConfigModel).GetProperties().Where(x => x.PropertyType == typeof(bool)))
                option.SetValue(ServerConfig.ToolManagerConfig, on);
        }

        // The shipped settings enable tool types 1 and 2 and disable 3.
        public static readonly Dictionary<int, string> ToolTypes = new Dictionary<int, string> { [1] = "1", [2] = "2" };
    }

    /// <summary>
    /// Runs with the base's default vendor; the comment in GetToolTableConfiguration calls this
    /// mode DEMO.
    /// </summary>
    public class SiemensToolTableAdapterTests : AdapterTestBase<SiemensToolTableAdapter>
    {
        /// <summary>
        /// Seeds a small consistent table. Tool 1 has one edge with id 1, tool 2 has none, and tool
        /// 3 has no family. Shank 1 has two positions and shank 2 has three. Both positions are in
        /// magazine 1 and only the second has a type set. Magazine 2 has no positions, which the
        /// refusal test relies on.
        /// </summary>
        private void FillTable()
        {
            Nc.SiemensFamilies.AddRange(new[] { new FamilyModel { Id = 1, Name = "drills" }, new FamilyModel { Id = 2, Name = "mills" } });
            Nc.SiemensTools.AddRange(new[] {
                new SiemensToolModel { Id = 1, Name = "d6", FamilyName = "drills", Edges = { new EdgeModel { Id = 1, Length = 50 } } },
                new SiemensToolModel { Id = 2, Name = "m10", FamilyName = "mills" },
                new SiemensToolModel { Id = 3, Name = "m12" } });
            Nc.SiemensShanks.AddRange(new[] { new ShankModel { Id = 1, Positions = 2 }, new ShankModel { Id = 2, Positions = 3 } });
            Nc.SiemensPositions.AddRange(new[] { new PositionModel { MagazineId = 1, PositionId = 1 }, new PositionModel { MagazineId = 1, PositionId = 2, Type = 4 } });
        }

        [Fact]
        public void GetToolTableConfiguration()
        {
            Nc.ToolTableConfig = Control();

            Assert.False(adapter.GetToolTableConfiguration(out ToolTableConfigurationModel config).IsError());

            // Expects the adapter's own assisted-tooling flags, which differ from the
            // true/false/true values Control() sets.
            Assert.Equal(new[] { false, true, true }, config.Magazines.Select(x => x.AssistedToolingIsActive));
            Assert.True(config.RadiusMetricType);
            Assert.False(config.SelfAdaptivePathOptionActive);
            // DEMO keeps every field, though the shipped settings turn dynamicCompensation and gamma off.
            Assert.Equal(11, config.ToolsConfiguration.Count);
            Assert.True(config.SiemensBallufOption);
            Assert.False(config.FamilyOptionActive);
            // Custom fields here are not the control's "7:70:bool", so in this mode they come from
            // the adapter.
            Assert.Equal(new[] { "1:100:double", "2:101:int" }, CustomFields(config));
        }

        [Fact]
        public void ControlErrors_AnswerTheErrorWithEmptyModels()
        {
            Nc.MagazineAction = new MagazineActionModel { MagazineId = 1, InProgress = true };

            // Error code 3 is returned while the magazine action is in progress. The out model is
            // still created with empty collections, because Assert.Empty would throw on null.
            Assert.Equal(3, adapter.GetToolTableConfiguration(out ToolTableConfigurationModel config).errorCode);
            Assert.Empty(config.Magazines);
            Assert.Empty(config.ToolsConfiguration);

            // The configuration is set before disconnecting, so the second failure can only come
            // from the lost connection.
            Nc.ToolTableConfig = Control();
            adapter.Disconnect();
            Assert.Equal(1, adapter.GetToolTableConfiguration(out config).errorCode);
            Assert.Empty(config.Magazines);
            Assert.Equal(1, adapter.GetMagazineStatus(out var status).errorCode);
            // Status comes back with default values on error, even though the fake still holds an
            // action with InProgress true.
            Assert.False(status.InProgress);
        }

        [Fact]
        public void Reading()
        {
            FillTable();
            // GetMagazineStatus reports this action field by field, as the assertion below checks.
            Nc.MagazineAction = new MagazineActionModel { MagazineId = 1, PositionId = 2, ToolId = 3, InProgress = true };

            Assert.False(adapter.GetToolTableData(out var tools).IsError());
            Assert.False(adapter.GetShanksData(out var shanks).IsError());
            Assert.False(adapter.GetFamiliesData(out var families).IsError());
            Assert.False(adapter.GetMagazinesPositionsData(out var positions).IsError());
            Assert.False(adapter.GetMagazineStatus(out var status).IsError());

            Assert.Equal(new[] { "d6", "m10", "m12" }, tools.Select(x => x.Name));
            Assert.Equal(new[] { 2, 3 }, shanks.Select(x => x.Positions));
            Assert.Equal(new[] { "drills", "mills" }, families.Select(x => x.Name));
            // The first position never had a type set, so it reads as 0.
            Assert.Equal(new[] { 0, 4 }, positions.Select(x => x.Type));
            Assert.Equal((1, 2, 3, true), (status.MagazineId, status.PositionId, status.ToolId, status.InProgress));
        }

        [Fact]
        public void Editing()
        {
            // Positions are added without FillTable, so families, tools and shanks all start empty
            // and their ids start at 1.
            Nc.SiemensPositions.AddRange(new[] { new PositionModel { MagazineId = 1, PositionId = 1 }, new PositionModel { MagazineId = 1, PositionId = 2 } });

            Assert.False(adapter.AddFamily("drills", out FamilyModel drills).IsError());
            Assert.False(adapter.AddFamily("mills", out FamilyModel mills).IsError());
            Assert.Equal((1, "drills", 2, "mills"), (drills.Id, drills.Name, mills.Id, mills.Name));
            var d6 = new SiemensToolModel { Name = "d6", FamilyName = "drills" };
            var m10 = new SiemensToolModel { Name = "m10", FamilyName = "mills" };
            Assert.False(adapter.AddTool(ref d6).IsError());
            Assert.False(adapter.AddTool(ref m10).IsError());
            // AddTool writes the new id back through ref, which lets the later update and delete
            // calls address these tools.
            Assert.Equal((1, 2), (d6.Id, m10.Id));
            m10.Name = "m12";
            Assert.False(adapter.UpdateTool(ref m10).IsError());
            var s1 = new ShankModel { Name = "s1", Positions = 2 };
            var s2 = new ShankModel { Name = "s2", Positions = 2 };
            Assert.False(adapter.AddShank(ref s1).IsError());
            Assert.False(adapter.AddShank(ref s2).IsError());
            s2.Positions = 4;
            Assert.False(adapter.UpdateShank(ref s2).IsError());
            // The tool's FamilyName follows the rename, as the check on m10's family below shows.
            Assert.False(adapter.UpdateFamilyName("mills", "cutters").IsError());
            Assert.False(adapter.UpdateMagazinePosition(new PositionModel { MagazineId = 1, PositionId = 2, Disabled = true, Type = 7 }).IsError());
            Assert.False(adapter.DeleteTool(d6.Id).IsError());
            Assert.False(adapter.DeleteShank(s1.Id).IsError());
            // Drills is deleted only after d6, its only tool, has been removed.
            Assert.False(adapter.DeleteFamily("drills").IsError());

            adapter.GetToolTableData(out var tools);
            adapter.GetShanksData(out var shanks);
            adapter.GetFamiliesData(out var families);
            adapter.GetMagazinesPositionsData(out var positions);
            Assert.Equal(("m12", "cutters"), (tools.Single().Name, tools.Single().FamilyName));
            Assert.Equal(("s2", 4), (shanks.Single().Name, shanks.Single().Positions));
            Assert.Equal("cutters", families.Single().Name);
            Assert.Equal(new[] { (false, 0), (true, 7) }, positions.Select(x => (x.Disabled, x.Type)));
        }

        [Fact]
        public void Edges()
        {
            FillTable();
            var first = new EdgeModel { Length = 80 };
            var second = new EdgeModel { Length = 90 };

            // Tool 2 starts with no edges and gets ids 1 and 2, even though tool 1 already has an
            // edge with id 1, so edge ids are counted per tool.
            Assert.False(adapter.AddEdge(2, ref first).IsError());
            Assert.False(adapter.AddEdge(2, ref second).IsError());
            Assert.Equal((1, 2), (first.Id, second.Id));
            second.Length = 95;
            Assert.False(adapter.UpdateEdge(2, ref second).IsError());
            Assert.False(adapter.DeleteEdge(2, 1).IsError());

            adapter.GetToolTableData(out var tools);
            // tools[1] is tool 2, in the order FillTable added the tools. Only edge 2, with the
            // updated length, is left on it.
            EdgeModel kept = tools[1].Edges.Single();
            Assert.Equal((2, 95.0), (kept.Id, kept.Length));
            // Deleting edge 1 of tool 2 leaves tool 1's edge 1 in place.
            Assert.Equal(1, tools[0].Edges.Single().Id);
        }

        [Fact]
        public void MagazineLoading()
        {
            FillTable();

            // Loads a bare tool into position 1 and shank 1 into position 2. The returned mounted
            // model echoes what now sits at each position.
            Assert.False(adapter.LoadToolInMagazine(1, new NewToolInMagazineModel { PositionId = 1, ToolId = 1 }, out MountedToolModel tool).IsError());
            Assert.False(adapter.LoadToolInMagazine(1, new NewToolInMagazineModel { PositionId = 2, ShankId = 1 }, out MountedToolModel shank).IsError());
            Assert.Equal((1, 1, 2, 1), (tool.PositionId, tool.ToolId, shank.PositionId, shank.ShankId));
            // After this call, shank 2 holds tool 2 under key or index 1, as checked through
            // freeShanks[0].Tools[1] below.
            Assert.False(adapter.LoadTooolIntoShank(2, 1, 2).IsError());
            Assert.False(adapter.GetMagazinePositionsAndTools(1, out var mounted).IsError());
            Assert.False(adapter.GetNotInMagazinesTools(out var freeShanks, out var freeTools).IsError());
            // Position 2 holds a shank, so its ToolId is null.
            Assert.Equal(new int?[] { 1, null }, mounted.Select(x => x.ToolId));
            // Shank 1 sits in the magazine, so only shank 2 counts as outside any magazine.
            Assert.Equal(new[] { 2 }, freeShanks.Select(x => x.Id));
            Assert.Equal(2, freeShanks[0].Tools[1]);
            // Tool 1 is in the magazine and tool 2 is in shank 2, which leaves only tool 3.
            Assert.Equal(new[] { 3 }, freeTools.Select(x => x.Id));

            Assert.False(adapter.UnloadTooolFromShank(2, 1).IsError());
            Assert.False(adapter.UnloadToolInMagazine(1, 1).IsError());
            adapter.GetMagazinePositionsAndTools(1, out mounted);
            adapter.GetNotInMagazinesTools(out freeShanks, out freeTools);
            // Once position 1 is emptied it is no longer listed, and only the shank at position 2
            // remains.
            Assert.Equal(1, mounted.Single().ShankId);
            Assert.Empty(freeShanks[0].Tools);
            Assert.Equal(new[] { 1, 2, 3 }, freeTools.Select(x => x.Id));
        }

        [Fact]
        public void MagazineLoading_RefusedByTheControl_GivesEmptyResults()
        {
            FillTable();

            // Magazine 2 has no positions in FillTable, and the control answers with error code 3
            // and an empty list.
            Assert.Equal(3, adapter.GetMagazinePositionsAndTools(2, out var mounted).errorCode);
            Assert.Empty(mounted);
            // Tool 9 does not exist. The out model is still created, with no tool id.
            Assert.Equal(3, adapter.LoadToolInMagazine(1, new NewToolInMagazineModel { PositionId = 1, ToolId = 9 }, out MountedToolModel placed).errorCode);
            Assert.Null(placed.ToolId);
        }

        [Fact]
        public void TdiAndTablet()
        {
            FillTable();
            // Puts tool 3 at position 1 so that the clear and unload calls below refer to a
            // mounted tool.
            adapter.LoadToolInMagazine(1, new NewToolInMagazineModel { PositionId = 1, ToolId = 3 }, out _);

            Assert.False(adapter.WriteEmptyBalluf(new SiemensToolModel { Id = 2, Name = "m10" }).IsError());
            // WriteEmptyBalluf hands the given tool to the fake's tablet.
            Assert.Equal(2, Nc.BallufTablet.Id);
            Assert.False(adapter.AbortEmptyBalluf().IsError());
            // A second abort fails with code 3, since the first one already ended the tablet
            // write.
            Assert.Equal(3, adapter.AbortEmptyBalluf().errorCode);
            Assert.False(adapter.ClearBallufTablet(1, 1, 3).IsError());
            // Each of the calls below replaces the magazine status, so a snapshot is taken after
            // each call before the next one runs.
            adapter.GetMagazineStatus(out var clearing);
            Assert.False(adapter.TDILoad(1, 2).IsError());
            adapter.GetMagazineStatus(out var loading);
            Assert.False(adapter.TDIUnload(1, 1, 3).IsError());
            adapter.GetMagazineStatus(out var unloading);
            Assert.Equal((1, 3, true), (clearing.PositionId, clearing.ToolId, clearing.InProgress));
            // TDILoad names only magazine and position, so the reported tool id is 0.
            Assert.Equal((1, 2, 0, true), (loading.MagazineId, loading.PositionId, loading.ToolId, loading.InProgress));
            Assert.Equal((1, 3), (unloading.PositionId, unloading.ToolId));
        }
    }

    public class SiemensToolTableAdapterOsaiTests : AdapterTestBase<SiemensToolTableAdapter>
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test here starts with a fresh
        /// Control() configuration.
        /// </summary>
        public SiemensToolTableAdapterOsaiTests() : base("OSAI")
        {
            Nc.ToolTableConfig = Control();
        }

        [Fact]
        public void GetToolTableConfiguration_OptionsOn_OnlyOffsetFieldsGo()
        {
            SetOptions(true);

            Assert.False(adapter.GetToolTableConfiguration(out ToolTableConfigurationModel config).IsError());

            // With all options on, only "wear", the tool field with subcategory "offset", is
            // removed.
            Assert.Equal(new[] { "name", "toolTypeCode", "shankId", "familyId", "multi", "coolant", "dyn", "tcpX", "chip", "lifeTime" },
                Names(config.ToolsConfiguration));
            Assert.Equal(new[] { 2, 2, 2, 2 }, new[] { config.FamiliesConfiguration.FamilyConfiguration.Count,
                config.FamiliesConfiguration.FamilyReadOnlyConfiguration.Count, config.ShanksConfiguration.ShankConfiguration.Count, config.MagazinePosConfiguration.Count });
            // Balluf is reported false here even though the control's configuration has it true.
            Assert.Equal(new[] { true, true, true, true, true, false }, new[] { config.FamilyOptionActive, config.MultitoolOptionActive,
                config.OffsetOptionActive, config.LifeOption, config.SelfAdaptivePathOptionActive, config.SiemensBallufOption });
            // The enabled tool types fill the select values of the first family field and the
            // first magazine-position field.
            Assert.Equal(ToolTypes, config.FamiliesConfiguration.FamilyConfiguration[0].SelectValues);
            Assert.Equal(ToolTypes, config.MagazinePosConfiguration[0].SelectValues);
            Assert.Equal(new[] { "1:100:double", "2:101:int" }, CustomFields(config));
        }

        [Fact]
        public void GetToolTableConfiguration_OptionsOff_RemoveTheirFields()
        {
            SetOptions(false);
            // SetOptions leaves string settings unchanged, so the metric type is set here
            // separately.
            ServerConfig.ToolManagerConfig.ToolMetricType = "radius";

            adapter.GetToolTableConfiguration(out ToolTableConfigurationModel config);

            // Without families, the family fields that stay join the tool fields.
            Assert.Equal(new[] { "toolType", "name", "toolTypeCode" }, Names(config.ToolsConfiguration));
            Assert.Equal(new[] { "toolType" }, Names(config.FamiliesConfiguration.FamilyConfiguration));
            Assert.Equal(new[] { "residual" }, Names(config.FamiliesConfiguration.FamilyReadOnlyConfiguration));
            Assert.Equal(new[] { "positions" }, Names(config.ShanksConfiguration.ShankConfiguration));
            Assert.Equal(new[] { "type" }, Names(config.MagazinePosConfiguration));
            Assert.Equal(new[] { false, false, false, false, false, false }, new[] { config.FamilyOptionActive, config.MultitoolOptionActive,
                config.OffsetOptionActive, config.LifeOption, config.SelfAdaptivePathOptionActive, config.RadiusMetricType });
        }

        [Fact]
        public void GetToolTableConfiguration_OtherVendor_FiltersLikeOsaiButKeepsTheControlsCustomFields()
        {
            // Replaces the OSAI vendor set by the constructor. The filtering stays the same, but
            // custom fields now come from the control.
            ServerConfig.NcConfig.NcVendor = "FANUC";

            adapter.GetToolTableConfiguration(out ToolTableConfigurationModel config);

            // "dyn" goes and "tcpX" stays, following the shipped settings for dynamicCompensation
            // and tcp.
            Assert.DoesNotContain("dyn", Names(config.ToolsConfiguration));
            Assert.Contains("tcpX", Names(config.ToolsConfiguration));
            Assert.Equal(new[] { "7:70:bool" }, CustomFields(config));
        }
    }

    public class SiemensToolTableAdapterSiemensTests : AdapterTestBase<SiemensToolTableAdapter>
    {
        public SiemensToolTableAdapterSiemensTests() : base("SIEMENS")
        {
        }

        [Fact]
        public void GetToolTableConfiguration_KeepsTheFieldsAndCustomFields_AndSetsToolTypeCodes()
        {
            // Set inside the test, since this class's constructor does not seed a configuration.
            Nc.ToolTableConfig = Control();
            SetOptions(false);

            Assert.False(adapter.GetToolTableConfiguration(out ToolTableConfigurationModel config).IsError());

            // Even with every option off, all eleven tool fields are kept.
            Assert.Equal(11, config.ToolsConfiguration.Count);
            // The second tool field is toolTypeCode, and it receives the enabled tool types as its
            // select values.
            Assert.Equal(ToolTypes, config.ToolsConfiguration[1].SelectValues);
            Assert.True(config.SiemensBallufOption);
            Assert.False(config.MultitoolOptionActive);
            // Custom fields come straight from the control, as in the FANUC case.
            Assert.Equal(new[] { "7:70:bool" }, CustomFields(config));
        }
    }
}
