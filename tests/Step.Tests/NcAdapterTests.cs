/*
 * Tests the adapter's NC-side work against a connected DEMO control: choosing the control class
 * from the configured vendor, the watchdog and connection state, axes and process data, generic
 * control data, alarms, power-on data, function access and the maintenance list with its per-user
 * rights. Each test writes the device's state into the control through Nc or stores rows with
 * Save, calls one adapter method and compares the result, often flattened into strings or tuples
 * so one assertion covers a whole list. The maintenance helpers build tasks and performances as
 * offsets from one timestamp per test, and SeedUsers supplies the three ranked users that the
 * rights checks depend on.
 */
using CMS_CORE_Library.Demo;
using CMS_CORE_Library.Fanuc;
using CMS_CORE_Library.Models;
using CMS_CORE_Library.Models.DataStructures;
using CMS_CORE_Library.Osai;
using CMS_CORE_Library.Siemens;
using Step.Config;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels.MaintenanceModels;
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
    public class NcAdapterTests : AdapterTestBase<NcAdapter>
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this is taken once per test and every
        /// helper's dates are offsets from the same moment.
        /// </summary>
        private readonly DateTime now = DateTime.Now;

        // Users 1 (rank 1), 2 (rank 5) and 3 (rank 10, CMS admin) on machine 1.
        private static void SeedUsers()
        {
            for (int i = 1; i <= 3; i++)
                Save(new DbRoleModel { RoleId = i, Name = "role" + i, Rank = new[] { 1, 5, 10 }[i - 1], IsCmsAdmin = i == 3 },
                    new DbUserModel { UserId = i, Name = new[] { "ann", "bob", "cms" }[i - 1] },
                    new DbMachineUserModel { UserId = i, MachineId = 1, RoleId = i });
        }

        /// <summary>
        /// The defaults give a task owned by user 1, with counter 0, interval 0 and unit HOURS,
        /// created now and due now; the day offsets count from the shared now.
        /// </summary>
        private DbMaintenanceModel Task(int id, Constants.MAINTENANCE_TYPE type, int? userId = 1, int counterId = 0, int interval = 0,
            Constants.MAINTENANCE_UNIT unit = HOURS, double createdDaysAgo = 0, double deadlineInDays = 0)
            => new DbMaintenanceModel { MaintenanceId = id, Type = type, UserId = userId, CounterId = counterId, Interval = interval, UnitOfMeasure = unit,
                CreationDate = now.AddDays(-createdDaysAgo), Deadline = now.AddDays(deadlineInDays), Title = "task" + id };

        /// <summary>
        /// counterMinutes goes into CounterValue, which the counter traces below treat as minutes;
        /// every performance is recorded by user 2, bob.
        /// </summary>
        private DbPerformedMaintenanceModel Performed(int id, int maintenanceId, DateTime date, int counterMinutes = 0, int controlWord = 0)
            => new DbPerformedMaintenanceModel { PerformedMaintenanceId = id, MaintenanceId = maintenanceId, Date = date, CounterValue = counterMinutes,
                ControlWord = controlWord, MaintainerId = 2 };

        /// <summary>
        /// Fails the test on any error so that callers get the list directly.
        /// </summary>
        private List<DTOMaintenanceModel> ListFor(int userId)
        {
            Assert.False(adapter.GetMaintenancesWithPermissions(out var list, userId).IsError());
            return list;
        }

        [Fact]
        public void LinkToTheConfiguredControl()
        {
            // SetNumericalControl reads NcVendor each time it runs, so changing the shared config
            // switches the class it returns.
            Assert.IsType<Nc_Demo>(adapter.SetNumericalControl());
            var config = ServerConfig.NcConfig;
            config.NcVendor = "FANUC";
            Assert.IsType<Nc_Fanuc>(adapter.SetNumericalControl());
            config.NcVendor = "OSAI";
            Assert.IsType<Nc_Osai>(adapter.SetNumericalControl());
            config.NcVendor = "SIEMENS";
            Assert.IsType<Nc_Siemens>(adapter.SetNumericalControl());
            // Reset to DEMO before the watchdog and Dispose calls, since under SIEMENS Dispose
            // keeps the link, as the next test shows.
            config.NcVendor = "DEMO";

            // The watchdog call sets the control's Watchdog flag.
            Assert.False(adapter.ManageWatchdog().IsError());
            Assert.True(Nc.Watchdog);

            adapter.Disconnect();
            // Error code 1 marks a call made with no connection; reconnecting makes the watchdog
            // work again, and Dispose closes the link the same way Disconnect does.
            Assert.Equal(1, adapter.ManageWatchdog().errorCode);
            Assert.False(adapter.Connect().IsError());
            Assert.False(adapter.ManageWatchdog().IsError());
            adapter.Dispose();
            Assert.Equal(1, adapter.ManageWatchdog().errorCode);
        }

        [Fact]
        public void Dispose_OnSiemens_KeepsTheLink()
        {
            // The vendor changes after Connect, so Nc is still the connected demo control, yet
            // Dispose follows the SIEMENS rule and leaves it connected; the base's Dispose
            // disconnects it afterwards.
            ServerConfig.NcConfig.NcVendor = "SIEMENS";
            adapter.Dispose();
            Assert.True(Nc.NC_IsConnected());
        }

        [Fact]
        public void CallsBeforeConnect_AnswerNotConnected()
        {
            // Never connected, so each call answers code 1 instead of throwing, the maintenance
            // list included.
            var idle = new NcAdapter();
            Assert.Equal(1, idle.GetAxesPositions(out _).errorCode);
            Assert.Equal(1, idle.GetProcessesData(out _).errorCode);
            Assert.Equal(1, idle.GetNcAlarms(out _).errorCode);
            Assert.Equal(1, idle.GetMaintenancesWithPermissions(out _, 1).errorCode);
            Assert.False(idle.Connect().IsError());
            Assert.False(idle.GetProcessesData(out _).IsError());
            // This adapter is not the base's, so it is disconnected here.
            idle.Disconnect();
        }

        [Fact]
        public void Axes()
        {
            // For each process p, positions are interpolated p and p + 0.5, machine 10p,
            // programmed 20p and to-go 30p; only process 2 has axes, and it is the selected one.
            Nc.Processes.AddRange(new[] { new ProcessDataModel { Id = 1 }, new ProcessDataModel { Id = 2 } });
            for (ushort p = 1; p <= 2; p++)
            {
                Nc.InterpPositions[p] = new List<double> { p, p + 0.5 };
                Nc.MachinePositions[p] = new List<double> { 10 * p };
                Nc.ProgrPositions[p] = new List<double> { 20 * p };
                Nc.DistancesToGo[p] = new List<double> { 30 * p };
            }
            Nc.Axes[2] = new List<AxisModel>
            {
                new AxisModel { Id = 1, Name = "X", IsSelectable = true, Type = AXIS_TYPE.LINEAR },
                new AxisModel { Id = 2, Name = "B", Type = AXIS_TYPE.ROTARY }
            };
            Nc.SelectedProcess = 2;

            // The all-processes read gives one entry per process, in process order.
            Assert.False(adapter.GetAxesPositions(out var all).IsError());
            Assert.Equal(new[] { 1.0, 1.5 }, all[0].interpolated);
            Assert.Equal(new[] { 10.0 }, all[0].machine);
            Assert.Equal(new[] { 20.0 }, all[0].programmePos);
            Assert.Equal(new[] { 30.0 }, all[0].toGo);
            Assert.Equal(new[] { 2.0, 2.5 }, all[1].interpolated);

            // The selected process is 2, so to-go is 30 × 2 = 60.
            Assert.False(adapter.GetAxesPositionsBySelectedProcess(out var selected).IsError());
            Assert.Equal(new[] { 60.0 }, selected.toGo);

            Assert.False(adapter.GetAxesPositionsByProcess(1, out var first).IsError());
            Assert.Equal(new[] { 20.0 }, first.programmePos);

            // Axis data comes from the selected process 2 only, in the order stored.
            Assert.False(adapter.ReadAxisData(out var names).IsError());
            Assert.Equal(new[] { "1 X True LINEAR", "2 B False ROTARY" }, names.Select(x => $"{x.Id} {x.Name} {x.IsSelectable} {x.Type}"));
        }

        [Fact]
        public void Axes_NoSelectedProcess_AndMissingPositions()
        {
            // Process 1 is listed, but nothing is selected and no positions or axes are stored.
            Nc.Processes.Add(new ProcessDataModel { Id = 1 });
            Assert.False(adapter.GetAxesPositionsBySelectedProcess(out var selected).IsError());
            Assert.Empty(selected.interpolated);
            Assert.False(adapter.ReadAxisData(out var names).IsError());
            Assert.Empty(names);
            // Reading every process's positions fails with code 3 because process 1 has none,
            // while the selected-process reads above return empty results.
            Assert.Equal(3, adapter.GetAxesPositions(out _).errorCode);
        }

        [Fact]
        public void ControlData()
        {
            // Two processes give ProcessNumber 2; model, PLC version and installation date are not
            // set by the test, so they are whatever the DEMO control supplies.
            Nc.Processes.AddRange(new[] { new ProcessDataModel { Id = 1 }, new ProcessDataModel { Id = 2 } });
            Nc.CurrentDateTime = new DateTime(2025, 3, 4, 5, 6, 7);
            Nc.Language = new CultureInfo("it-IT");
            Nc.SerialNumber = "SN-77";
            Nc.SoftwareVersion = "V3.2";
            Nc.ModelName = "31i-B";
            Nc.MachineNumber = "A1234";
            Nc.UnitOfMeasure = "inch";
            // With letters allowed, the machine number A1234 comes back as is.
            ServerConfig.NcConfig.MachineNumberHasLetters = true;

            Assert.False(adapter.GetNcGenericData(out var g).IsError());
            // The language is reduced to its two-letter code: it-IT gives it.
            Assert.Equal(("DEMO-5AX", "it", (ushort)2, "inch", "1.0.0"), (g.Model, g.Language, g.ProcessNumber, g.UnitOfMeasurement, g.PlcVersion));
            Assert.Equal(("SN-77", "V3.2", "31i-B", "A1234"), (g.SerialNumber, g.NcSoftwareVersion, g.NcModel, g.CmsMachineIdNumber));
            Assert.Equal((new DateTime(2025, 3, 4, 5, 6, 7), new DateTime(2024, 1, 15)), (g.DateTime, g.InstallationDate));
            // ServerVersion is the server's own version and build date, not read from the control.
            Assert.Equal(SupportFunctions.GetSoftwareVersionAndBuildDate(), g.ServerVersion);
        }

        [Fact]
        public void ControlData_EmptyMachineNumber_ReadsAsZeros()
        {
            // MachineNumber is never set here, so the adapter has only an empty value to format.
            Nc.Language = new CultureInfo("en");
            Assert.False(adapter.GetNcGenericData(out var g).IsError());
            Assert.Equal("0000", g.CmsMachineIdNumber);
        }

        [Fact]
        public void Alarms()
        {
            // Process alarms are flattened into one list tagged with their process, process 1's
            // before process 2's.
            Nc.Processes.AddRange(new[] { new ProcessDataModel { Id = 1 }, new ProcessDataModel { Id = 2 } });
            Nc.NcAlarms.Add(new AlarmModel { Id = 10, Message = "E-stop" });
            Nc.NcAlarms.Add(new AlarmModel { Id = 11, Message = "Door" });
            Nc.ProcessAlarms[1] = new List<AlarmModel> { new AlarmModel { Id = 20, Message = "Axis X" } };
            Nc.ProcessAlarms[2] = new List<AlarmModel> { new AlarmModel { Id = 21, Message = "Spindle" }, new AlarmModel { Id = 22, Message = "Coolant" } };
            // Shipped InitialAlarmsConfig: PLC id 1 restorable, 2 not, 3 not configured.
            Nc.PlcMessages.Add(new PlcAlarmModel { Id = 1 });
            Nc.PlcMessages.Add(new PlcAlarmModel { Id = 2, IsWarning = true, Process = 2 });
            Nc.PlcMessages.Add(new PlcAlarmModel { Id = 3 });

            Assert.False(adapter.GetNcAlarms(out var alarms).IsError());
            Assert.Equal(new[] { "10 E-stop", "11 Door" }, alarms.NcAlarms.Select(x => $"{x.Id} {x.Message}"));
            Assert.Equal(new[] { "20 Axis X 1", "21 Spindle 2", "22 Coolant 2" }, alarms.ProcessAlarms.Select(x => $"{x.Id} {x.Message} {x.Process}"));
            Assert.Equal(new[] { "1 False 0 True", "2 True 2 False", "3 False 0 False" },
                alarms.PlcAlarms.Select(x => $"{x.Id} {x.IsWarning} {x.Process} {x.RestorationIsEnabled}"));

            // RestoreAlarm sets RestorationIsActive on alarm 1, and RefreshAlarm removes alarm 2,
            // leaving 1 and 3.
            Assert.False(adapter.RestoreAlarm(1).IsError());
            Assert.False(adapter.RefreshAlarm(2).IsError());
            adapter.GetNcAlarms(out alarms);
            Assert.Equal(new[] { "1 True", "3 False" }, alarms.PlcAlarms.Select(x => $"{x.Id} {x.RestorationIsActive}"));

            // Refreshing all alarms empties the PLC list.
            Assert.False(adapter.RefreshAllAlarms().IsError());
            adapter.GetNcAlarms(out alarms);
            Assert.Empty(alarms.PlcAlarms);
        }

        [Fact]
        public void PowerOnData()
        {
            // Items 1 and 2 belong to pre-power-on and item 3 to post-power-on.
            Nc.PowerOnData.PrePowerOn.Items = new Dictionary<uint, bool> { [1] = false, [2] = true };
            Nc.PowerOnData.PostPowerOn.Items = new Dictionary<uint, bool> { [3] = false };
            Nc.AxesReset.AddRange(new[] { true, false });

            Assert.False(adapter.GetPowerOnData(out var data).IsError());
            Assert.Equal(new Dictionary<uint, bool> { [1] = false, [2] = true }, data.PrePowerOn.Items);
            Assert.Equal(new Dictionary<uint, bool> { [3] = false }, data.PostPowerOn.Items);
            Assert.Equal(new[] { true, false }, data.AxisReset);

            // PutPowerOnData takes only an item id and sets that item true in whichever group
            // holds it.
            Assert.False(adapter.PutPowerOnData(1).IsError());
            Assert.False(adapter.PutPowerOnData(3).IsError());
            adapter.GetPowerOnData(out data);
            Assert.True(data.PrePowerOn.Items[1]);
            Assert.True(data.PostPowerOn.Items[3]);
        }

        [Fact]
        public void Processes()
        {
            // Process 2 is selected, can load a program and owns the queue, details and offsets;
            // neither process is Running or Paused, so IsRunning is false.
            Nc.Processes.AddRange(new[] { new ProcessDataModel { Id = 1, PartProgramName = "a.cnc", Reps = 2, Type = "MAIN", Visible = true },
                new ProcessDataModel { Id = 2, PartProgramName = "b.cnc", Reps = 1, Type = "AUX", CanLoadProgram = true, IsInAlarm = true } });
            Nc.SelectedProcess = 2;
            Nc.ProcessDetails[2] = new SelectedProcessData { Origin = "G54", ActiveOffsetId = 3, ProcessMessage = "hi", RapidOverride = 50,
                WorkOverride = 80, FeedOverride = 90, OffsetData = new List<double> { 1.5 } };
            Nc.Queues[2] = new QueueStatusModel { Status = QUEUE_STATUS.RUNNING, StartStopQueueEnabled = true };
            Nc.UnitOfMeasure = "inch";
            // Axis 4 belongs to process 1, the process selected next.
            Nc.Axes[1] = new List<AxisModel> { new AxisModel { Id = 4, IsSelectable = true } };
            Nc.HeadOverrides[7] = 100;

            Assert.False(adapter.GetProcessesData(out var data).IsError());
            Assert.Equal(new[] { "1 a.cnc 2 MAIN True False False", "2 b.cnc 1 AUX False True True" },
                data.processes.Select(x => $"{x.Id} {x.PartProgramName} {x.Reps} {x.Type} {x.Visible} {x.CanLoadProgram} {x.IsInAlarm}"));
            Assert.Equal((2, true, false), (data.SelectedProcess, data.CanLoadProgram, data.IsRunning));
            Assert.Equal((QUEUE_STATUS.RUNNING, true), (data.QueueStatus, data.StartStopQueueEnabled));
            Assert.Equal(("G54", 3, "hi", 50, 80, 90), (data.ActiveOrigin, data.ActiveOffsetId, data.ProcessMessage, data.RapidOverride, data.WorkOverride, data.FeedOverride));
            Assert.Equal(new[] { 1.5 }, data.offsetData);
            Assert.Equal("inch", data.UnitMeasure);

            // After switching to process 1 the process-level values follow it: CanLoadProgram is
            // false and ActiveOrigin null, since only process 2 has details.
            Assert.False(adapter.PutSelectProcess(1).IsError());
            Assert.False(adapter.PutSelectAxis(4).IsError());
            adapter.GetProcessesData(out data);
            Assert.Equal((1, false, (byte)4, (string)null), (data.SelectedProcess, data.CanLoadProgram, data.SelectedAxis, data.ActiveOrigin));

            // Each plus or minus moves head 7's override by one: 100 → 101 → 100 → 99.
            Assert.False(adapter.PutOverride(7, "plus").IsError());
            Assert.Equal(101, Nc.HeadOverrides[7]);
            adapter.PutOverride(7, "minus");
            adapter.PutOverride(7, "minus");
            Assert.Equal(99, Nc.HeadOverrides[7]);
        }

        [Fact]
        public void Processes_FirstFlaggedSelectedWins_AndRunningOrPausedSetsIsRunning()
        {
            // Nc.SelectedProcess is left unset and both processes are flagged selected; the first
            // flagged, process 1, is taken along with its CanLoadProgram, and its Pause status
            // counts as running.
            Nc.Processes.AddRange(new[] { new ProcessDataModel { Id = 1, IsSelected = true, CanLoadProgram = true, Status = PROC_STATUS.Pause },
                new ProcessDataModel { Id = 2, IsSelected = true} });
            adapter.GetProcessesData(out var data);
            Assert.Equal((1, true, true), (data.SelectedProcess, data.CanLoadProgram, data.IsRunning));

            // IsRunning looks at every process: with process 1 Ready it turns false, and it turns
            // true again when process 2, which is not the selected one, runs.
            Nc.Processes[0].Status = PROC_STATUS.Ready;
            adapter.GetProcessesData(out data);
            Assert.False(data.IsRunning);

            Nc.Processes[1].Status = PROC_STATUS.Running;
            adapter.GetProcessesData(out data);
            Assert.True(data.IsRunning);
        }

        [Fact]
        public void FunctionsAccess()
        {
            // PLC functions 100 and 102 are active and 101 is not; stored functionality 3 maps to
            // PLC id 999, which the control lacks, and PLC id 102 has no stored row, so neither is
            // listed.
            Nc.FunctionAccess.AddRange(new[] { new FunctionalityModel { Id = 100, Active = true }, new FunctionalityModel { Id = 101 }, new FunctionalityModel { Id = 102, Active = true } });
            Save(new DbFunctionalityModel { FunctionalityId = 1, Name = "tools", PlcFunctionId = 100 },
                new DbFunctionalityModel { FunctionalityId = 2, Name = "alarms", PlcFunctionId = 101 },
                new DbFunctionalityModel { FunctionalityId = 3, Name = "other", PlcFunctionId = 999 });

            Assert.False(adapter.GetFunctionsMappedWithNC(out var functions).IsError());
            Assert.Equal(new[] { "1 tools True", "2 alarms False" }, functions.Select(x => $"{x.Id} {x.Name} {x.Active}"));

            // With no functions on the PLC nothing is listed, even though the rows are stored.
            Nc.FunctionAccess.Clear();
            Assert.False(adapter.GetFunctionsMappedWithNC(out functions).IsError());
            Assert.Empty(functions);
        }

        [Fact]
        public void Maintenances()
        {
            // Counter values are returned raw, in seconds; task 3 belongs to user 2.
            SeedUsers();
            Nc.Counters.AddRange(new[] { new CounterModel { Id = 3, Value = 7325 }, new CounterModel { Id = 4, Value = 600 } });
            var performedAt = now.AddDays(-1);
            Save(Task(1, TIME, counterId: 3, interval: 4), Task(2, DATE, createdDaysAgo: 10, deadlineInDays: 10),
                Task(3, FREQ, userId: 2, interval: 2, unit: DAYS, createdDaysAgo: 1), Performed(1, 1, performedAt, counterMinutes: 2));

            Assert.False(adapter.GetMainenancesCounter(out var counters).IsError());
            Assert.Equal(new[] { "3 7325", "4 600" }, counters.Select(x => $"{x.Id} {x.Value}"));

            // User 1 owns tasks 1 and 2 and may perform them, but not task 3 of the higher-ranked
            // user 2; the DATE task still reports the default unit HOURS.
            var list = ListFor(1);
            Assert.Equal(new[] { "1 task1 TIME HOURS True", "2 task2 DATE HOURS True", "3 task3 FREQ DAYS False" },
                list.Select(x => $"{x.Id} {x.Title} {x.Type} {x.UnitOfMeasure} {x.CanPerform}"));
            // The last performance and its maintainer, user 2 (bob), are joined onto task 1.
            Assert.Equal(performedAt, list[0].LastPerformedDate.Value, TimeSpan.FromSeconds(1));
            Assert.Equal((2, "bob"), (list[0].Maintainer.Id, list[0].Maintainer.Name));

            // Read as user 2, who owns task 3, both rights are granted.
            Assert.False(adapter.GetMaintenanceDataById(3, 2, out var task).IsError());
            Assert.Equal((3, true, true), (task.Id, task.CanEdit, task.CanPerform));
        }

        [Fact]
        public void Maintenances_TimeTasks_PercentageAndRemainingTime()
        {
            SeedUsers();
            // 7,325 s is 122 whole minutes; 18,000 s is 300.
            Nc.Counters.AddRange(new[] { new CounterModel { Id = 3, Value = 7325 }, new CounterModel { Id = 4, Value = 18000 } });
            // Task 2 was performed at counter minute 2, and task 4 points at counter 9, which the
            // control lacks; the list comes back in task id order.
            Save(Task(1, TIME, counterId: 3, interval: 4), Task(2, TIME, counterId: 3, interval: 4), Task(3, TIME, counterId: 4, interval: 4),
                Performed(1, 2, now, counterMinutes: 2), Task(4, TIME, counterId: 9, interval: 4));

            var list = ListFor(1);
            // Task 1: 122 of 240 minutes is 50.8 %, rounded to 51, with 118 minutes left, and
            // PlcCounter reads 3 for 7,325 s while OriginalPlcCounter keeps the seconds. Task 4
            // has no counter, so it shows 0 % with the full 240 minutes and both counters 0.
            Assert.Equal((51, TimeSpan.FromMinutes(118), 3u, 7325u), (list[0].PercentageOfCompletion, list[0].MissingDays, list[0].PlcCounter, list[0].OriginalPlcCounter));
            Assert.Equal((0, TimeSpan.FromMinutes(240), 0u, 0u), (list[3].PercentageOfCompletion, list[3].MissingDays, list[3].PlcCounter, list[3].OriginalPlcCounter));
            // Task 2 counts from its last performance: 122 − 2 = 120 minutes, exactly half. Task 3
            // has 300 minutes against 240, capped at 100 % and shown as 60 minutes overdue; its
            // PlcCounter reads 5 for 18,000 s.
            Assert.Equal((50, TimeSpan.FromMinutes(120)), (list[1].PercentageOfCompletion, list[1].MissingDays));
            Assert.Equal((100, TimeSpan.FromMinutes(-60), 5u, 18000u), (list[2].PercentageOfCompletion, list[2].MissingDays, list[2].PlcCounter, list[2].OriginalPlcCounter));
        }

        [Fact]
        public void Maintenances_DateAndFreqTasks_AfterATimeTask()
        {
            SeedUsers();
            Nc.Counters.Add(new CounterModel { Id = 3, Value = 7325 });
            // Each DATE or FREQ task follows an unperformed TIME task at 51 %, so their own values
            // show nothing carries over from the task before.
            Save(Task(1, TIME, counterId: 3, interval: 4), Task(2, DATE, createdDaysAgo: 10, deadlineInDays: 10),
                Task(3, TIME, counterId: 3, interval: 4), Task(4, FREQ, interval: 2, unit: DAYS, createdDaysAgo: 1),
                Task(5, TIME, counterId: 3, interval: 4), Task(6, DATE, createdDaysAgo: 10, deadlineInDays: 10),
                Task(7, TIME, counterId: 3, interval: 4), Task(8, FREQ, interval: 1, unit: DAYS, createdDaysAgo: 30),
                Performed(1, 6, now.AddDays(-1)), Performed(2, 8, now.AddHours(-12)));

            var list = ListFor(1);
            Assert.Equal(new[] { 51, 50, 51, 50, 51, 100, 51, 50 }, list.Select(x => x.PercentageOfCompletion));
            // Tasks without a counter report 0 in both counter fields.
            Assert.Equal(new[] { "2 0 0", "4 0 0", "6 0 0", "8 0 0" },
                list.Where(x => x.Type != "TIME").Select(x => $"{x.Id} {x.PlcCounter} {x.OriginalPlcCounter}"));
            // Task 2 has passed 10 of its 20 days with 10 left; task 4 1 of 2 days with 1 left;
            // task 6, performed a day ago, shows 100 % and nothing left; task 8 counts from its
            // performance 12 hours ago, leaving half of its one day.
            Assert.Equal(10, list[1].MissingDays.TotalDays, 2);
            Assert.Equal(1, list[3].MissingDays.TotalDays, 2);
            Assert.Equal(TimeSpan.Zero, list[5].MissingDays);
            Assert.Equal(0.5, list[7].MissingDays.TotalDays, 2);
        }

        [Fact]
        public void Maintenances_RightsAreSetForEachTask()
        {
            SeedUsers();
            // Task 1 is user 1's, task 2 is user 2's, and task 3 has no user, so it is a CMS task.
            Save(Task(1, DATE, deadlineInDays: 1), Task(2, DATE, userId: 2, deadlineInDays: 1), Task(3, DATE, userId: null, deadlineInDays: 1));

            // User 1, of rank 1, gets rights only on its own task, and the CMS task comes back
            // without its title.
            Assert.Equal(new[] { "task1 True True False", "task2 False False False", " False False True" },
                ListFor(1).Select(x => $"{x.Title} {x.CanEdit} {x.CanPerform} {x.CreatedByCms}"));
            // User 3, the CMS admin, may edit and perform the other users' tasks but only perform
            // the CMS task; user 2, of rank 5, gets no rights on it.
            Assert.Equal(new[] { "True True", "True True", "False True" }, ListFor(3).Select(x => $"{x.CanEdit} {x.CanPerform}"));
            Assert.Equal("False False", ListFor(2).Select(x => $"{x.CanEdit} {x.CanPerform}").Last());
        }

        [Fact]
        public void Maintenances_ControlWordMinus2_HidesLastPerformedDateAndMaintainer()
        {
            SeedUsers();
            // With control word 0 a performance fills both fields, as in Maintenances; with −2 the
            // test expects both to stay null.
            Save(Task(1, DATE, createdDaysAgo: 1, deadlineInDays: 1), Performed(1, 1, now, controlWord: -2));
            var task = ListFor(1).Single();
            Assert.Null(task.LastPerformedDate);
            Assert.Null(task.Maintainer);
        }
    }
}
