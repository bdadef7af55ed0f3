/*
 * Tests the adapter's PLC-side reads and writes against the connected DEMO control: maintenance
 * expiry, soft keys, the M154 to M157 operator inputs, SCADA schemas, screen and language, the
 * licence service-date check, worked-time counters and the active client. Each test fills the
 * control memory through the base class's Nc property or stores rows with Save, calls the adapter,
 * then checks both the returned models and what the adapter wrote back into the control or the
 * database. FillScada and AssertEveryKind are shared with the Siemens class at the end, so one
 * schema is checked through ReadScadaData under DEMO and through ReadScadasData under SIEMENS.
 */
using CMS_CORE_Library.Models;
using CMS_CORE_Library.Models.DataStructures;
using Step.Database;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels.Scada;
using Step.NC;
using Step.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;
using static Step.Utils.Constants.MAINTENANCE_TYPE;
using static Step.Utils.Constants.MAINTENANCE_UNIT;

namespace Step.Tests
{
    /// <summary>
    /// Runs under the DEMO vendor set by the base's parameterless constructor, with a fresh
    /// database and empty control memory for each test.
    /// </summary>
    public class NcAdapterPlcTests : AdapterTestBase<NcAdapter>
    {
        /// <summary>
        /// Every task built here watches counter 3 and is owned by user 1 unless userId is given;
        /// passing null gives a task with no user, which the adapter marks as CreatedByCms. The
        /// title is "task" plus the id so results can be matched to rows.
        /// </summary>
        private static DbMaintenanceModel Maintenance(int id, Constants.MAINTENANCE_TYPE type, int interval, Constants.MAINTENANCE_UNIT unit, DateTime created, DateTime deadline, int? userId = 1)
            => new DbMaintenanceModel { MaintenanceId = id, Type = type, CounterId = 3, Interval = interval, UnitOfMeasure = unit, CreationDate = created, Deadline = deadline, UserId = userId, Title = "task" + id };

        /// <summary>
        /// Some expiration dates are stamped by the adapter with its own clock, a moment after the
        /// test's now, so those are compared within a ten-second window instead of exactly.
        /// </summary>
        private static void AssertNear(DateTime expected, DateTime actual)
            => Assert.InRange(actual, expected.AddSeconds(-5), expected.AddSeconds(5));

        [Fact]
        public void GetExpiredMaintenances()
        {
            var now = DateTime.Now;
            // Counter 3 reads 18,000 s, five hours, past task 1's four-hour interval; task 2's
            // deadline was two days ago; task 3 was never performed and fell due one day after its
            // creation three days ago, so all three are expected.
            Nc.Counters.Add(new CounterModel { Id = 3, Value = 5 * 3600 });
            Save(Maintenance(1, TIME, 4, HOURS, now.AddDays(-30), now),
                Maintenance(2, DATE, 0, DAYS, now.AddDays(-10), now.AddDays(-2), null),
                Maintenance(3, FREQ, 1, DAYS, now.AddDays(-3), now));

            // Called twice so the second result can show that an expiration date, once found, is
            // kept rather than worked out again.
            Assert.False(adapter.GetExpiredMaintenances(out var first).IsError());
            Assert.False(adapter.GetExpiredMaintenances(out var second).IsError());

            first = first.OrderBy(x => x.Id).ToList();
            Assert.Equal(new[] { 1, 2, 3 }, first.Select(x => x.Id));
            // The task with no user is flagged CreatedByCms and comes back with an empty title,
            // though its stored title is task2.
            Assert.Equal(new[] { "task1", "", "task3" }, first.Select(x => x.Title));
            Assert.Equal(new[] { false, true, false }, first.Select(x => x.CreatedByCms));
            // Task 1 expires on a counter, so its date is the moment of the call; task 2 expires
            // exactly at its deadline; task 3 at creation plus one day, about two days ago.
            AssertNear(now, first[0].ExpirationDate);
            Assert.Equal(now.AddDays(-2), first[1].ExpirationDate);
            AssertNear(now.AddDays(-2), first[2].ExpirationDate);
            // Task 1's date would move by milliseconds if recomputed, so equality with the first
            // call shows the stored date is reused, and each database row's LastExpirationDate
            // holds the same values.
            Assert.Equal(first.Select(x => x.ExpirationDate), second.OrderBy(x => x.Id).Select(x => x.ExpirationDate));
            using (var ctx = new StepDbContext())
                Assert.Equal(first.Select(x => x.ExpirationDate), ctx.Maintenances.OrderBy(x => x.MaintenanceId).ToList().Select(x => x.LastExpirationDate.Value));
        }

        [Fact]
        public void GetExpiredMaintenances_FreqInHours_ExpiresOneIntervalAfterLastPerformed()
        {
            var now = DateTime.Now;
            // Performed three hours ago with a two-hour interval, so expiry falls one hour ago;
            // the creation date ten days back no longer counts once a performance exists.
            Save(Maintenance(1, FREQ, 2, HOURS, now.AddDays(-10), now),
                new DbPerformedMaintenanceModel { PerformedMaintenanceId = 1, MaintenanceId = 1, Date = now.AddHours(-3) });

            Assert.False(adapter.GetExpiredMaintenances(out var expired).IsError());

            AssertNear(now.AddHours(-1), expired.Single().ExpirationDate);
        }

        [Fact]
        public void GetExpiredMaintenances_TasksNotDue_AreLeftOut()
        {
            var now = DateTime.Now;
            // 300 minutes on the counter, 200 of them before the last maintenance
            Nc.Counters.Add(new CounterModel { Id = 3, Value = 300 * 60 });
            // Task 1 has run 300 − 200 = 100 minutes since its last performance, short of its 120;
            // task 2 was performed five days ago, after its creation, so its passed deadline does
            // not count; task 3 was created 23 hours ago and falls due in one hour.
            Save(Maintenance(1, TIME, 2, HOURS, now.AddDays(-30), now),
                Maintenance(2, DATE, 0, DAYS, now.AddDays(-10), now.AddDays(-1)),
                Maintenance(3, FREQ, 1, DAYS, now.AddHours(-23), now),
                new DbPerformedMaintenanceModel { PerformedMaintenanceId = 1, MaintenanceId = 1, CounterValue = 200, Date = now.AddDays(-1) },
                new DbPerformedMaintenanceModel { PerformedMaintenanceId = 2, MaintenanceId = 2, Date = now.AddDays(-5) });
            // Task 4 points at counter 9, which the control does not hold; the test expects it to
            // be skipped rather than make the call fail.
            var noCounter = Maintenance(4, TIME, 2, HOURS, now.AddDays(-30), now);
            noCounter.CounterId = 9;
            Save(noCounter);

            Assert.False(adapter.GetExpiredMaintenances(out var expired).IsError());

            Assert.Empty(expired);
            // Nothing expired, so no row has been given a LastExpirationDate.
            using (var ctx = new StepDbContext())
                Assert.All(ctx.Maintenances.ToList(), x => Assert.Null(x.LastExpirationDate));
        }

        [Fact]
        public void SoftKeys()
        {
            // PLC user keys 0, 2 and 4 are active and 3 inactive, each valued id + 10; NC key 1 is
            // active and 2 inactive, each valued id + 20.
            Nc.UserSoftKeys.AddRange(new[] { 0u, 2u, 3u, 4u }.Select(id => new SoftKeysModel { Id = id, Active = id != 3, Value = (int)id + 10 }));
            Nc.NcSoftKeys.AddRange(new[] { 1u, 2u }.Select(id => new SoftKeysModel { Id = id, Active = id == 1, Value = (int)id + 20 }));

            // Both lists are read before the clicks, so they show the PLC's state before any key
            // is toggled.
            Assert.False(adapter.GetUserSoftKeys(out var user).IsError());
            Assert.False(adapter.GetNcSoftKeys(out var nc).IsError());
            Assert.False(adapter.PutUserSoftKeyClick(3).IsError());
            Assert.False(adapter.PutNcSoftKeyClick(1).IsError());

            // the group (1) follows its sub-keys (2, 3) and carries only its visibility
            Assert.Equal(new[] { 2, 3, 1, 4 }, user.Select(x => x.Id));
            // Key 0 exists on the PLC yet is left out of the ids above, and the order 2, 3, 1, 4
            // is not the PLC's, so only configured keys are listed.
            Assert.Equal(new[] { true, false, false, true }, user.Select(x => x.Active));
            Assert.Equal(new[] { 12, 13, 0, 14 }, user.Select(x => x.Value));
            Assert.Equal(new[] { "lights", "lights", "lights", "vacuum" }, user.Select(x => x.Category));
            Assert.True(user[2].Visible && user[3].Visible);
            Assert.Equal(new uint[] { 1, 2 }, nc.Select(x => x.Id));
            Assert.Equal(new[] { true, false }, nc.Select(x => x.Active));
            Assert.Equal(new[] { 21, 22 }, nc.Select(x => x.Value));
            // Each click flips the key's Active flag in the control: user key 3, at index 2, goes
            // from off to on, and NC key 1 from on to off.
            Assert.True(Nc.UserSoftKeys[2].Active);
            Assert.False(Nc.NcSoftKeys[0].Active);

            // configured keys missing from the PLC read as inactive
            Nc.UserSoftKeys.RemoveAll(x => x.Id == 2 || x.Id == 4);
            Nc.NcSoftKeys.RemoveAll(x => x.Id == 2);
            // Re-read after keys 2 and 4 were taken off the PLC: they and the group read 0, while
            // key 3 keeps its 13.
            Assert.False(adapter.GetUserSoftKeys(out user).IsError());
            Assert.False(adapter.GetNcSoftKeys(out nc).IsError());
            Assert.Equal(new[] { 0, 13, 0, 0 }, user.Select(x => x.Value));
            Assert.Equal(new[] { 21, 0 }, nc.Select(x => x.Value));
        }

        [Fact]
        public void SoftKeys_NoneOnThePlc_ListNothing()
        {
            // With no keys at all on the PLC both lists come back empty, unlike the case above
            // where configured keys missing one by one are still listed.
            Assert.False(adapter.GetUserSoftKeys(out var user).IsError());
            Assert.False(adapter.GetNcSoftKeys(out var nc).IsError());

            Assert.Empty(user);
            Assert.Empty(nc);
        }

        [Fact]
        public void OperatorInputs()
        {
            // Process 1 waits on a button choice and process 2 on a number; M156 entries 1 and 2
            // are configured inputs and 9 is not; M157 has a running countdown on process 1 and a
            // timer request on process 2; M154 holds one message per process.
            Nc.M155Data.Add(new M155InputIsNeededModel { Process = 1, IsNeeded = true, Message = "pick", Type = M155_INPUT_TYPE.BUTTONS, Buttons = { [1] = "Go", [2] = "Stop" } });
            Nc.M155Data.Add(new M155InputIsNeededModel { Process = 2, IsNeeded = true, Message = "depth", Type = M155_INPUT_TYPE.NUMERIC });
            Nc.M156Data.Add(new M156InputIsNeededModel { Id = 1, Process = 1, Value = 1 });
            Nc.M156Data.Add(new M156InputIsNeededModel { Id = 2, Process = 2 });
            Nc.M156Data.Add(new M156InputIsNeededModel { Id = 9, Process = 3 });
            Nc.M157Data.Add(new M157DataModel { Process = 1, CountdownIsActive = true, Timer = 5 });
            Nc.M157Data.Add(new M157DataModel { Process = 2, Timer = 0, TimerInputNeeded = true });
            Nc.M154Data.Add(new M154DataModel { Process = 1, Message = "door" });
            Nc.M154Data.Add(new M154DataModel { Process = 2, Message = "air" });
            Nc.MtcStatus = true;

            // Type is returned as the name of the enum value.
            Assert.False(adapter.GetM155Data(out var m155).IsError());
            Assert.Equal(new[] { "BUTTONS", "NUMERIC" }, m155.Select(x => x.Type));
            Assert.Equal(new[] { "pick", "depth" }, m155.Select(x => x.Message));
            Assert.Equal("Stop", m155[0].Buttons[2]);
            Assert.All(m155, x => Assert.True(x.IsNeeded));
            // Writing for a process stores the value in that process's M155 entry and clears
            // IsNeeded, as the re-read shows for button 2 and the number 4.5.
            Assert.False(adapter.WriteM155Data(1, 2).IsError());
            Assert.False(adapter.WriteM155Data(2, 4.5).IsError());
            adapter.GetM155Data(out m155);
            Assert.Equal(new[] { 2, 4.5 }, m155.Select(x => x.Value));
            Assert.All(m155, x => Assert.False(x.IsNeeded));

            // Only entry 2 is written; entry 1 keeps the value 1 set on the control.
            Assert.False(adapter.WriteM156Data(2, 7.5).IsError());
            Assert.False(adapter.GetM156Data(out var m156).IsError());
            // id 9 has no entry in InputsOperatorConfig
            Assert.Equal(new[] { 1, 2 }, m156.Select(x => x.Id));
            // The test sets no type or buttons on the M156 entries, so these come from the
            // configured inputs: entry 1 gets buttons keyed 1 and 2, and the numeric entry gets
            // none.
            Assert.Equal(new[] { "BUTTONS", "NUMERIC" }, m156.Select(x => x.Type));
            Assert.Equal(new[] { 1, 7.5 }, m156.Select(x => x.Value));
            Assert.Equal(new[] { 1, 2 }, m156[0].Buttons.Keys);
            Assert.Null(m156[1].Buttons);
            Assert.All(m156, x => Assert.True(x.isM156));

            // Writing 30 on process 2 answers its timer request: the timer reads 30 and
            // TimerInputNeeded clears, while process 1's running countdown of 5 is left as it was.
            Assert.False(adapter.WriteM157Data(2, 30).IsError());
            Assert.False(adapter.GetM157Data(out var m157).IsError());
            Assert.Equal(new ushort[] { 5, 30 }, m157.Select(x => x.Timer));
            Assert.Equal(new[] { true, false }, m157.Select(x => x.CountdownIsActive));
            Assert.All(m157, x => Assert.False(x.TimerInputNeeded));

            // The M154 read also hands back the control's MTC status, set true above.
            Assert.False(adapter.GetM154Data(out var m154, out bool mtc).IsError());
            Assert.True(mtc);
            Assert.Equal(new[] { "door", "air" }, m154.Select(x => x.Message));
            // Acknowledging process 1 removes its message, leaving only process 2's.
            Assert.False(adapter.WriteM154Ack(1).IsError());
            adapter.GetM154Data(out m154, out mtc);
            Assert.Equal(2, m154.Single().Process);
        }

        /// <summary>
        /// Builds an input status whose enabled bit sits at address ON, which FillScada sets true.
        /// </summary>
        private static ScadaSchemaStatusModel Status(string action, string type, string value, int round = 0)
            => new ScadaSchemaStatusModel { Action = action, Type = type, MemValueIndex = value, MemEnabledIndex = "ON", Round = round };

        /// <summary>
        /// Writes five addresses into the control's SCADA memory and returns schema 7 with one
        /// layer holding every component kind, each tied to one of those addresses; it takes the
        /// control as an argument so the Siemens class can fill its own.
        /// </summary>
        internal static ScadaSchemaModel FillScada(CMS_CORE_Library.Nc nc)
        {
            foreach (var (address, value) in new (string, object)[] { ("ON", true), ("OFF", false), ("BAR", 42), ("FLOAT", 3.14159), ("WORD", 12) })
                nc.ScadaMemory[address] = value;
            return new ScadaSchemaModel
            {
                Id = 7,
                Layers =
                {
                    new ScadaSchemaLayerModel
                    {
                        Labels = { new ScadaSchemaLabelModel { Id = 1, MemEnabledIndex = "OFF" }, new ScadaSchemaLabelModel { Id = 2 } },
                        Buttons = { new ScadaSchemaButtonModel { Id = 3, Status = new ScadaSchemaStatusModel { MemEnabledIndex = "ON" } } },
                        Images = { new ScadaSchemaImageModel { Id = 4, Status = new ScadaSchemaStatusModel { MemVisibleIndex = "ON", Negate = true } },
                            new ScadaSchemaImageModel { Id = 5, Status = new ScadaSchemaStatusModel { MemVisibleIndex = "ON" } } },
                        ProgressBars = { new ScadaSchemaProgressBarModel { Id = 6, MemValueIndex = "BAR" } },
                        Inputs = { new ScadaSchemaInputModel { Id = 7, Status = Status("read", "Floating", "FLOAT", 2) },
                            new ScadaSchemaInputModel { Id = 8, Status = Status("write", "Uint16", "WORD") } }
                    }
                }
            };
        }

        /// <summary>
        /// Checks the values FillScada's memory must produce for each component kind, so both
        /// vendors' read paths are held to one result.
        /// </summary>
        internal static void AssertEveryKind(DTOScadaModel scada)
        {
            // Label 1 follows OFF and is hidden, label 2 has no address and is shown; image 4
            // negates ON to false, image 5 shows ON as is.
            Assert.Equal(new[] { (1, false), (2, true) }, scada.Labels.OrderBy(x => x.Id).Select(x => (x.Id, x.IsVisible)));
            Assert.Equal((3, true), scada.Buttons.Select(x => (x.Id, x.IsEnabled)).Single());
            Assert.Equal(new[] { (4, false), (5, true) }, scada.Images.OrderBy(x => x.Id).Select(x => (x.Id, x.IsVisible)));
            // The progress bar's 42 comes back as a byte.
            Assert.Equal((6, (byte)42), scada.ProgressBars.Select(x => (x.Id, x.Value)).Single());
            // a read-only input is never enabled, whatever its enabled bit
            Assert.Equal(new[] { (7, false), (8, true) }, scada.Inputs.Select(x => (x.Id, x.Value.IsEnabled)));
            // Input 7 is Floating with Round 2, so 3.14159 becomes 3.14; input 8 is Uint16 and
            // reads 12 as a ushort.
            Assert.Equal(3.14, scada.Inputs[0].Value.Value);
            Assert.Equal((ushort)12, scada.Inputs[1].Value.Value);
        }

        [Fact]
        public void Scada()
        {
            // Both addresses start false and only B is then set through WriteScada, so A's button
            // stays disabled and B's becomes enabled.
            Nc.ScadaMemory["A"] = false;
            Nc.ScadaMemory["B"] = false;
            // Each schema has one button enabled by the given address; only id 1 is flagged for
            // the production page.
            ScadaSchemaModel Schema(int id, string address) => new ScadaSchemaModel { Id = id, Name = address, IsInProductionPage = id == 1,
                Layers = { new ScadaSchemaLayerModel { Buttons = { new ScadaSchemaButtonModel { Id = id, Status = new ScadaSchemaStatusModel { MemEnabledIndex = address } } } } } };

            Assert.False(adapter.WriteScada("B", SCADA_MEM_TYPE.Bool, true).IsError());
            // The ids are 1, 2, 1, and the result holds two schemas: the second schema with id 1
            // (on B) is dropped and the first, on A, is kept.
            Assert.False(adapter.ReadScadasData(new List<ScadaSchemaModel> { Schema(1, "A"), Schema(2, "B"), Schema(1, "B") }, out var scadas).IsError());

            Assert.Equal(new[] { (1, "A", true, false), (2, "B", false, true) },
                scadas.Select(x => (x.Id, x.Name, x.IsInProductionPage, x.Buttons.Single().IsEnabled)));
            // An address that is not in the control's memory makes the whole read answer error
            // code 3.
            Assert.Equal(3, adapter.ReadScadasData(new List<ScadaSchemaModel> { Schema(3, "NONE") }, out _).errorCode);
        }

        [Fact]
        public void ReadScadaData_OtherVendor_ReadsEveryComponentKind()
        {
            // Under DEMO the single-schema ReadScadaData is used; the Siemens class reads the same
            // schema through ReadScadasData.
            var schema = FillScada(Nc);

            Assert.False(adapter.ReadScadaData(schema, out var scada).IsError());

            AssertEveryKind(scada);
        }

        [Fact]
        public void ScreenAndLanguage()
        {
            // The language call is only checked for no error; only the screen page is read back.
            Assert.False(adapter.SetActiveScreen((short)CMS_CORE_Library.Nc.SCREEN_PAGE.TOOLS).IsError());
            Assert.False(adapter.SetActiveLanguage(new CultureInfo("it-IT")).IsError());

            Assert.Equal(CMS_CORE_Library.Nc.SCREEN_PAGE.TOOLS, Nc.ScreenPage);
        }

        [Fact]
        public void LicenceServiceDate()
        {
            Nc.MachineNumber = "1234";
            Nc.Candy = 987654321;

            Assert.False(adapter.ManageCandies().IsError());
            // no key decodes, so the service date has passed and the PLC copy is left alone
            Assert.True(Nc.ExpiredCandy);
            Assert.Equal(987654321, Nc.Candy);
            // The flag is cleared by hand so that the second call, made straight after, can show
            // it does not set it again.
            Nc.ExpiredCandy = false;
            Assert.False(adapter.ManageCandies().IsError());
            // the next check is a minute away
            Assert.False(Nc.ExpiredCandy);

            adapter.WriteCandy(DateTime.Now.AddYears(1), 1234);
            Assert.Equal(0, Nc.Candy);
        }

        [Fact]
        public void WorkedTimeAndCounters()
        {
            // Heads 1 and 2 hold 120 and 45, the machine 900, counters 1 and 2 hold 600 and 700;
            // these methods answer true or false instead of an error result.
            Nc.HeadWorkedTimes[1] = 120;
            Nc.HeadWorkedTimes[2] = 45;
            Nc.MachineWorkedTime = 900;
            Nc.Counters.Add(new CounterModel { Id = 1, Value = 600 });
            Nc.Counters.Add(new CounterModel { Id = 2, Value = 700 });

            Assert.True(adapter.ReadHeadWTime(2, out uint head2));
            // Resetting head 1 zeroes it, while resetting the machine time with 10 leaves 10, so
            // that argument is the new value rather than a flag.
            Assert.True(adapter.ResetHeadWTime(1));
            Assert.True(adapter.ReadHeadWTime(1, out uint head1));
            Assert.True(adapter.ReadMachineWTime(out uint machine));
            Assert.True(adapter.ResetMachineWTime(10));
            Assert.True(adapter.ReadMachineWTime(out uint machineAfter));
            // Only counter 2 is reset; counter 1 keeps its 600.
            Assert.True(adapter.ResetMaintenanceCounter(2));
            adapter.GetMainenancesCounter(out var counters);

            Assert.Equal((45u, 0u, 900u, 10u), (head2, head1, machine, machineAfter));
            Assert.Equal(new uint[] { 600, 0 }, counters.Select(x => x.Value));
        }

        [Fact]
        public void WorkedTimeAndCounters_ControlErrors_AnswerFalse()
        {
            // Only head 1 exists, so head 2 and counter 5 are unknown to the control.
            Nc.HeadWorkedTimes[1] = 120;

            Assert.False(adapter.ReadHeadWTime(2, out uint hour));
            // A failed read still sets its out value, to 0.
            Assert.Equal(0u, hour);
            Assert.False(adapter.ResetHeadWTime(2));
            Assert.False(adapter.ResetMaintenanceCounter(5));
            // Once disconnected, the machine-time calls fail as well.
            adapter.Disconnect();
            Assert.False(adapter.ReadMachineWTime(out _));
            Assert.False(adapter.ResetMachineWTime(0));
        }

        [Fact]
        public void GetActiveClient()
        {
            // The id is expected back unchanged.
            Nc.ActiveClient = 3;

            Assert.False(adapter.GetActiveClient(out int clientId).IsError());

            Assert.Equal(3, clientId);
        }
    }

    /// <summary>
    /// Same base with the vendor set to SIEMENS, used to read FillScada's schema through the
    /// list-based ReadScadasData.
    /// </summary>
    public class NcAdapterPlcSiemensTests : AdapterTestBase<NcAdapter>
    {
        public NcAdapterPlcSiemensTests() : base("SIEMENS")
        {
        }

        [Fact]
        public void ReadScadasData_Siemens_ReadsEveryComponentKind()
        {
            var schema = NcAdapterPlcTests.FillScada(Nc);

            Assert.False(adapter.ReadScadasData(new List<ScadaSchemaModel> { schema }, out var scadas).IsError());

            // The list holds one entry, which keeps the schema's id 7.
            Assert.Equal(7, scadas.Single().Id);
            NcAdapterPlcTests.AssertEveryKind(scadas.Single());
        }
    }
}
