/*
 * Wraps one numerical-control connection, picked by the configured vendor, and turns its raw reads
 * into the DTO models the rest of the server returns. Operator actions such as soft keys,
 * overrides, alarm restores and SCADA writes go straight through to the controller. Most read
 * methods follow one pattern: allocate the out value first, issue the NC reads in a fixed order,
 * and return the first TaldarenError that reports a failure, leaving the out value partly filled.
 * Maintenance methods combine PLC counters with database rows, and GetExpiredMaintenances also
 * writes expiration dates back. ManageCandies reconciles a licence value held in the PLC with one
 * held on the PC and rewrites both through WriteCandy.
 */
using Step.Config;
using Step.Database.Controllers;
using Step.Utils;
using Step.Model.DatabaseModels;
using Step.Model.DTOModels;
using Step.Model.DTOModels.AlarmModels;
using Step.Model.DTOModels.MaintenanceModels;
using Step.Model.DTOModels.Scada;
using TALDAREN_CORE_Library;
using TALDAREN_CORE_Library.Models;
using TALDAREN_CORE_Library.Models.DataStructures;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Step.Model.ConfigModels;
using Step.Model.Constants;

namespace Step.NC
{
    /// <summary>
    /// Owns the Nc instance for its lifetime. Dispose disconnects it for every vendor except
    /// SIEMENS, so a using block around a handler closes the link only for the other vendors.
    /// </summary>
    public class NcHandler : IDisposable
    {
        /// <summary>
        /// Built once by the constructor from ServerConfig.NcConfig and shared by every method. It
        /// is null when NcVendor matches none of the four vendor strings, so NcVendor must be one
        /// of them before any method here is called.
        /// </summary>
        public Nc numericalControl;

        public NcHandler()
        {
            // The vendor is read from ServerConfig only at construction, so a handler created
            // before a config change keeps its old controller.
            numericalControl = SetNumericalControl();
        }

        public void Dispose()
        {
            if (ServerConfig.NcConfig.NcVendor != "SIEMENS") {
                // Disconeccting from the nc when using siemens it's blocking the operator trying to work in hand, so now it's disabled.
                numericalControl.NC_Disconnect();
            }
        }

        public void Disconnect()
        {
            // Unlike Dispose, this disconnects for every vendor, SIEMENS included.
            numericalControl.NC_Disconnect();
        }

        public TaldarenError Connect()
        {
            // Connects only when not already connected. A null return means the link was already
            // up, so callers must test for null before reading the error and must treat null as
            // success.
            if (!numericalControl.NC_IsConnected())
                return numericalControl.NC_Connect();
            else
                return null;
        }

        /// <summary>
        /// Set the current numerical control initialized with actual nc configs 
        /// </summary>
        /// <returns></returns>
        public Nc SetNumericalControl()
        {
            // Matching is exact and case-sensitive, so "Fanuc" falls to the default branch. The
            // method only builds and returns the Nc object; it does not connect and does not
            // replace the numericalControl field.
            switch (ServerConfig.NcConfig.NcVendor)
            {
                case "DEMO":
                    return new TALDAREN_CORE_Library.Demo.Nc_Demo(ServerConfig.NcConfig.NcIpAddress, ServerConfig.NcConfig.NcPort);
                case "FANUC":
                    return new TALDAREN_CORE_Library.Fanuc.Nc_Fanuc(ServerConfig.NcConfig.NcIpAddress, ServerConfig.NcConfig.NcPort, 2000);
                case "SIEMENS":
                    // The Siemens controller is built without the configured address and port;
                    // only the same 2000 argument given to FANUC and OSAI is passed.
                    return new TALDAREN_CORE_Library.Siemens.Nc_Siemens(2000);
                case "OSAI": 
                    return new TALDAREN_CORE_Library.Osai.Nc_Osai(ServerConfig.NcConfig.NcIpAddress , ServerConfig.NcConfig.NcPort, 2000);
                default:
                    // Any other vendor string yields null, which the constructor stores unchanged.
                    return null;
            }
        }

        /// <summary>
        /// get all axes info for each process created also the selected
        /// </summary>
        /// <param name="axes"></param>
        /// <returns></returns>
        public TaldarenError GetAxesPositions(out List<DTOAxesModel> axes)
        {
            // Process numbers on the NC are 1-based, so the loop runs from 1 to processesNum
            // inclusive. With 3 processes the list gets the entries for processes 1, 2 and 3, in
            // that order.
            axes = new List<DTOAxesModel>();
            ushort processesNum = 0;
            // We need to get the number of processes
            var error = numericalControl.NC_RProcessesNum(ref processesNum);

            // If the count read fails, the list is returned empty.
            if (error.errorCode != 0)
                return error;

            // We're going to cycle all the processes to get the axes values.
            for (ushort it = 1; it <= processesNum; it++)
            {
                // A failure on any process stops the loop, and the caller gets the processes read
                // so far together with that error.
                error = GetAxesPositionsByProcess(it, out DTOAxesModel msg);
                if (error.errorCode != 0)
                    return error;
                axes.Add(msg);
            }
            // With zero processes the loop never runs, so the count read's own successful result
            // is returned with an empty list.
            return error;
        }

        /// <summary>
        /// Get the axes only relative at the selected process
        /// </summary>
        /// <param name="axes"></param>
        /// <returns></returns>
        public TaldarenError GetAxesPositionsBySelectedProcess(out DTOAxesModel axes)
        {
            axes = new DTOAxesModel();
            // A selected process of 0 is taken as no selection. In that case the axes model stays
            // empty and the successful result of the selection read is returned.
            ushort processId = 0;

            //Get selected process
            var error = numericalControl.PROC_RSelectedProcess(ref processId);
            if (error.IsError())
                return error;
            // if a process is running
            if (processId > 0)
                error = GetAxesPositionsByProcess(processId, out axes);
            return error;
        }

        /// <summary>
        /// Get the axes only relative to the passed process 
        /// </summary>
        /// <param name="processNum"></param>
        /// <param name="axes"></param>
        /// <returns></returns>
        public TaldarenError GetAxesPositionsByProcess(ushort processNum, out DTOAxesModel axes)
        {
            // The four positions are read in a fixed order: interpolated, machine, programmed,
            // then distance to go. A failure stops the sequence, so the later fields keep the
            // values of a fresh DTOAxesModel.
            axes = new DTOAxesModel();
            var error = numericalControl.AXES_RInterpPosition(processNum, ref axes.interpolated);
            // interpolated
            if (error.errorCode != 0)
                return error;
            // machine
            error = numericalControl.AXES_RMachinePosition(processNum, ref axes.machine);
            if (error.errorCode != 0)
                return error;
            // programmed position
            error = numericalControl.AXES_RProgrPosition(processNum, ref axes.programmePos);
            if (error.errorCode != 0)
                return error;
            // to go (rimanente)
            error = numericalControl.AXES_RDistanceToGo(processNum, ref axes.toGo);

            // The distance-to-go result is returned as it is, so its failure reaches the caller
            // the same way as the earlier reads.
            return error;
        }

        /// <summary>
        /// Get step axes positions
        /// </summary>
        /// <param name="axesNames"></param>
        /// <returns></returns>
        public TaldarenError ReadAxisData(out List<DTOAxisNameModel> axesNames)
        {
            // Axis names come only from the selected process. A selected process of 0 means none
            // is selected, and the list then stays empty.
            axesNames = new List<DTOAxisNameModel>();
            var axes = new List<AxisModel>();
            ushort selectedProcess = 0;

            var error = numericalControl.PROC_RSelectedProcess(ref selectedProcess);
            if (error.IsError())
                return error;
            // if a process is running
            if (selectedProcess != 0)
            {
                // The list is mapped from axes whatever this read returns. The read's error
                // becomes the method's result, so the caller must check it before trusting the
                // names.
                error = numericalControl.AXES_RAxesNames(selectedProcess, ref axes);
                // Type is an enum on AxisModel and is sent as its name string.
                axesNames = axes.Select(x => new DTOAxisNameModel
                {
                    Id = x.Id,
                    Name = x.Name, 
                    Type = x.Type.ToString(),
                    IsSelectable = x.IsSelectable
                }).ToList();
            }
            return error;
        }

        public TaldarenError ManageWatchdog()
        {
            // Pass-through to the PLC watchdog call, returning its result unchanged.
            return numericalControl.PLC_RWManageWatchdog();
        }

        /// <summary>
        /// gets the nc generic data
        /// </summary>
        /// <param name="genericData"></param>
        /// <returns></returns>
        public TaldarenError GetNcGenericData(out DTONcGenericDataModel genericData)
        {
            // The model is seeded with the configured machine model. Everything else comes from NC
            // reads in a fixed order, and the first failed read returns with the later fields
            // unset.
            genericData = new DTONcGenericDataModel(ServerConfig.MachineConfig.Model);

            // Date Time
            DateTime dateTime = new DateTime();
            var error = numericalControl.NC_RDateTime(ref dateTime);
            if (error.errorCode != 0)
                return error;
            genericData.DateTime = dateTime;

            // Language used: 
            CultureInfo cultureInfo = new CultureInfo("en");
            // cultureInfo is seeded with English before the read. Only the two-letter ISO code of
            // the result is kept, so a culture such as it-IT is stored as it.
            error = numericalControl.NC_RLanguage(ref cultureInfo);
            if (error.errorCode != 0)
                return error;
            genericData.Language = cultureInfo.TwoLetterISOLanguageName;
            // machine serial number
            string nc_data = "";
            // nc_data is reused by the next four string reads. Each value is copied into the model
            // before the next read replaces it.
            error = numericalControl.NC_RSerialNumber(ref nc_data);
            if (error.errorCode != 0)
                return error;
            genericData.SerialNumber = nc_data;
            // Nc Software version: 
            error = numericalControl.NC_RSoftwareVersion(ref nc_data);
            if (error.errorCode != 0)
                return error;
            genericData.NcSoftwareVersion = nc_data;
            // Model name: 
            error = numericalControl.NC_RModelName(ref nc_data);
            if (error.errorCode != 0)
                return error;
            genericData.NcModel = nc_data;
            // TALDAREN interface number: 
            error = numericalControl.NC_RMachineNumber(ref nc_data);
            if (error.errorCode != 0)
                return error;
            genericData.TaldarenMachineIdNumber = nc_data;
            // Number of processes of the nc: 
            ushort n_processes = 0;
            error = numericalControl.NC_RProcessesNum(ref n_processes);
            if (error.IsError())
                return error;
            // The next two values are not read from the NC. The installation date is parsed from
            // the config string with the current culture, and DateTime.Parse throws if that string
            // is not a date. The PLC version is a fixed string.
            genericData.ProcessNumber = n_processes;
            // installation date: 
            genericData.InstallationDate = DateTime.Parse(ServerConfig.NcConfig.InstallationDate);
            // PLC version: 
            genericData.PlcVersion = "1.0.0";
            // NC unit of measurement: 
            error = numericalControl.NC_RUnitOfMeasure(ref nc_data);
            if (error.errorCode != 0)
                return error;
            genericData.UnitOfMeasurement = nc_data;
            // The server version comes from SupportFunctions, not from the NC, and is set only
            // when every NC read has succeeded.
            genericData.ServerVersion = SupportFunctions.GetSoftwareVersionAndBuildDate();
            return error;
        }

        /// <summary>
        /// get nc generic alarms
        /// </summary>
        /// <param name="alarms"></param>
        /// <returns></returns>
        public TaldarenError GetNcAlarms(out DTOAlarmsModel alarms)
        {
            // Alarms are gathered in three groups, in order: NC-wide, per process, then PLC
            // messages. An error in any read returns the groups collected up to that point.
            alarms = new DTOAlarmsModel();
            List<AlarmModel> ncAlarms = new List<AlarmModel>();
            var error = numericalControl.NC_RActiveAlarms(ref ncAlarms);
            if (error.errorCode != 0)
                return error;
            foreach (var alarm in ncAlarms)
            {
                // Every alarm is stamped with the server's current time when it is read, not with
                // a time from the NC. Restoration is disabled for every NC and process alarm.
                alarms.NcAlarms.Add(new GenericAlarmModel                {
                    Id = alarm.Id,
                    Message = alarm.Message,
                    DateTime = DateTime.Now,
                    RestorationIsEnabled = false
                });
            }

            // Process alarms
            ushort n_proc = 0;
            error = numericalControl.NC_RProcessesNum(ref n_proc);
            if (error.errorCode != 0)
                return error;
            // Process numbers run from 1 to n_proc. Each process alarm keeps the Process value the
            // NC reports for it.
            for (ushort i = 1; i <= n_proc; i++)
            {
                error = numericalControl.PROC_RActiveAlarms(i, ref ncAlarms);
                if (error.errorCode != 0)
                    return error;
                foreach(var alarm in ncAlarms) {
                    alarms.ProcessAlarms.Add(new ProcessAlarmModel
                    {
                        Id = alarm.Id,
                        Message = alarm.Message,
                        Process = alarm.Process,
                        DateTime = DateTime.Now,
                        RestorationIsEnabled = false
                    });
                }
            }
            // PLC alarms
            var plcAlarms = new List<PlcAlarmModel>();
            // PLC messages carry their own RestorationIsActive state. Whether restoring is allowed
            // comes separately from configuration, below.
            error = numericalControl.PLC_RActiveMessages(ref plcAlarms);
            // get config of plc alarms 

            if (error.IsError())
                return error;

            bool restoreIsEnabled = false;
            foreach (var plcAlarm in plcAlarms)
            {
                // The first InitialAlarmsConfig entry with the same PlcId decides
                // RestorationIsEnabled, and an alarm with no entry gets false. The flag is
                // reassigned on every pass, so one alarm's setting never carries over to the next.
                AlarmsConfigModel initialSettings = ServerConfig.InitialAlarmsConfig.Where(x => x.PlcId == plcAlarm.Id).FirstOrDefault();
                if (initialSettings == null)
                {
                    restoreIsEnabled = false
                    ;
                }
                else
                {
                    restoreIsEnabled = initialSettings.RestoreIsActive;
                }
                alarms.PlcAlarms.Add(new DTOPlcAlarmModel
                {
                    Id = plcAlarm.Id,
                    IsWarning = plcAlarm.IsWarning,
                    Process = plcAlarm.Process,
                    RestorationIsActive = plcAlarm.RestorationIsActive,
                    DateTime = DateTime.Now,
                    RestorationIsEnabled = restoreIsEnabled
                });
            }

            return error;
        }

        /// <summary>
        /// Retrieve the power onData
        /// </summary>
        /// <param name="resultPowerOnData"></param>
        /// <returns></returns>
        public TaldarenError GetPowerOnData(out DTOPowerOnDataModel resultPowerOnData)
        {
            resultPowerOnData = new DTOPowerOnDataModel();
            // The nested pre and post power-on models are created up front and passed inside
            // powerOnData to the PLC read.
            var powerOnData = new PreAndPostPowerOnModel()
            {
                PostPowerOn = new PostPowerOnModel(),
                PrePowerOn = new PrePowerOnModel()
            };
            var error = numericalControl.PLC_RPowerOnData(ref powerOnData);
            if (error.IsError())
                return error;
            // They are copied into the result only after a successful read.
            resultPowerOnData.PrePowerOn = powerOnData.PrePowerOn;
            resultPowerOnData.PostPowerOn = powerOnData.PostPowerOn;
            // Axis reset data is written straight into the result's AxisReset field, and the error
            // of this read is the method's result.
            error = numericalControl.PLC_RAxesResetData(ref resultPowerOnData.AxisReset);
            return error;
        }

        /// <summary>
        /// get the processes data and aggregate it to create the processes viewmodel
        /// </summary>
        /// <param name="processesData"></param>
        /// <returns></returns>
        public TaldarenError GetProcessesData(out DTOProcessesDataModel processesData)
        {
            // Builds one ProcessModel per process, then adds data about the selected process, the
            // selected axis, the queue and the unit of measure.
            processesData = new DTOProcessesDataModel();
            ushort processesNumber = 0;
            var error = numericalControl.NC_RProcessesNum(ref processesNumber);
            if (error.errorCode != 0)
                return error;

            // processStatus serves only as a scratch value for PROC_RStatus during the loop.
            PROC_STATUS processStatus = PROC_STATUS.NONE;
            // Fetch processes status and data for each process: 
            for (ushort i = 1; i <= processesNumber; i++)
            {
                // Processes are numbered from 1 to processesNumber, and each pass appends one
                // ProcessModel. A failing read therefore returns with the processes listed so far.
                var processData = new ProcessDataModel();
                error = numericalControl.PROC_RStatusAndData(i, ref processData);
                if (error.IsError())
                    return error;
                processesData.processes.Add(new ProcessModel
                {
                    Id = processData.Id,
                    IsInAlarm = processData.IsInAlarm,
                    PartProgramName = processData.PartProgramName,
                    Reps = processData.Reps,
                    Status = processData.Status,
                    Type = processData.Type,
                    Visible = processData.Visible,
                    CanLoadProgram = processData.CanLoadProgram
                });
                // set selected process
                if (processData.IsSelected && processesData.SelectedProcess == 0)
                {
                    // Only the first process that reports IsSelected becomes the selected one; a
                    // SelectedProcess of 0 means it has not been set yet. If no process is
                    // selected, 0 is passed as is to the queue and selected-process reads below.
                    processesData.SelectedProcess = (ushort)processData.Id;
                    processesData.CanLoadProgram = processData.CanLoadProgram;
                }
                // check whether is running(if not already so)
                if (!processesData.IsRunning)
                {
                    // IsRunning turns true as soon as one process is RUNNING or READY, and
                    // PROC_RStatus is then skipped for the remaining processes. For example, with
                    // three processes where process 2 is READY, only processes 1 and 2 are
                    // queried.
                    error = numericalControl.PROC_RStatus(i, ref processStatus);
                    if (error.IsError())
                        return error;
                    if (processStatus == PROC_STATUS.RUNNING || processStatus == PROC_STATUS.READY)
                        processesData.IsRunning = true;
                    else
                        processStatus = PROC_STATUS.NONE;
                }
            }
            // Selected axis: 
            error = numericalControl.AXES_RSelectedAxis(ref processesData.SelectedAxis);
            if (error.IsError())
                return error;
            // Queue status: 
            QueueStatusModel queueData = new QueueStatusModel();
            // Queue data and selected-process data are both read for SelectedProcess cast to int,
            // so both follow the process chosen in the loop.
            error = numericalControl.FILES_RQueueDataByProcess(ref queueData, (int)processesData.SelectedProcess);
            if (error.IsError())
                return error;
            // Active origin:
            // Active frame offset ID: 
            // Process message: 
            // Rapid override: 
            // Work override: 
            SelectedProcessData selectedProcessData = new SelectedProcessData();
            error = numericalControl.PROC_RSelectedProcessData((int)processesData.SelectedProcess, ref selectedProcessData);
            if (error.IsError())
                return error;
            // feed override: 
            string unit_measure = "mm";

            // unit_measure is seeded with mm before the NC read supplies the actual unit.
            error = numericalControl.NC_RUnitOfMeasure(ref unit_measure);
            if (error.IsError())
                return error;

            // These top-level fields are filled only after every read has succeeded. On an earlier
            // error they keep their defaults, while the processes list may already hold entries.
            processesData.QueueStatus = queueData.Status;
            processesData.StartStopQueueEnabled = queueData.StartStopQueueEnabled;
            processesData.ActiveOrigin = selectedProcessData.Origin;
            processesData.ActiveOffsetId = selectedProcessData.ActiveOffsetId;
            processesData.ProcessMessage = selectedProcessData.ProcessMessage;
            processesData.RapidOverride = selectedProcessData.RapidOverride;
            processesData.WorkOverride = selectedProcessData.WorkOverride;
            processesData.offsetData = selectedProcessData.OffsetData;
            processesData.UnitMeasure = unit_measure;
            processesData.FeedOverride = selectedProcessData.FeedOverride;
            return error;
        }

        /// <summary>
        /// creates a model with all functionalities info
        /// </summary>
        /// <param name="functionsAccessList"></param>
        /// <returns></returns>
        public TaldarenError GetFunctionsMappedWithNC(out List<DTORuntimeFunctionalityModel> functionsAccessList)
        {
            functionsAccessList = new List<DTORuntimeFunctionalityModel>();
            List<FunctionalityModel> plc_functionalities = null;

            // Read NC data
            var error = numericalControl.PLC_RFunctionAccess(ref plc_functionalities);
            // A null or empty PLC list returns the read's error with an empty result and no
            // database access. When the list has entries, the database mapping runs whatever the
            // read reported, and that error is still returned.
            if (plc_functionalities == null || plc_functionalities.Count == 0)
                return error;

            // Match with template data
            using (FunctionsAccessController db_functions = new FunctionsAccessController())
                functionsAccessList = db_functions.GetFunctionsMappedWithPlc(plc_functionalities);

            return error;
        }

        /// <summary>
        /// Get all the counters of the machine
        /// </summary>
        /// <returns></returns>
        public TaldarenError GetMainenancesCounter(out List<CounterModel> counters)
        {
            counters = new List<CounterModel>();
            // counters is allocated before the call so the out parameter is assigned whatever the
            // PLC read does.
            return numericalControl.PLC_RMachineCounters(ref counters);
        }

        /// <summary>
        /// Gets the maintenance info by id
        /// </summary>
        /// <param name="mantenanceId"></param> The Maintenance Id
        /// <param name="userId"></param> Signed user id
        /// <returns></returns>
        public TaldarenError GetMaintenanceDataById(int maintenanceId, int userId, out DTOMaintenanceModel dTOMaintenance)
        {
            // Builds the full permission-checked list and picks the entry whose Id matches. An
            // unknown id leaves dTOMaintenance null with a success result, so null must be handled
            // separately from an error.
            dTOMaintenance = null;
            TaldarenError error = GetMaintenancesWithPermissions(out List<DTOMaintenanceModel> maintenances, userId);
            if (error.IsError()) {
                return error;
            } else {
                dTOMaintenance = maintenances.Where(x => x.Id == maintenanceId).FirstOrDefault();
            }
            return error;
        }

        /// <summary>
        /// Retrieves all the maintenances with persmissions
        /// </summary>
        /// <param name="userId"></param> Signed user id
        /// <returns></returns>
        public TaldarenError GetMaintenancesWithPermissions(out List<DTOMaintenanceModel> dtoMaintenancesModel, int userId)
        {
            dtoMaintenancesModel = new List<DTOMaintenanceModel>();

            // Counters are read from the PLC before any database access, and a PLC failure returns
            // an empty list.
            var error = GetMainenancesCounter(out List<CounterModel> counters);
            if (error.IsError())
                return error;

            using (var maintenanceController = new MaintenancesController())
            {
                // Only the last performed record of each maintenance is used, found by
                // MaintenanceId. No record means the maintenance has never been performed.
                List<PerformedMaintenanceModel> performedMaintenances = maintenanceController.FindLastPerformedMaintenances();
                List<MaintenanceModel> maintenances = maintenanceController.FindAll();

                // These values are declared outside the loop. Each of the three type branches sets
                // the percentage and missing time for the current maintenance before its DTO is
                // built.
                double currMaintenancePercentageOfCompletion = 0;
                TimeSpan currMaintenanceMissingDays = new TimeSpan();
                CounterModel currPlcCounter = new CounterModel();

                bool currPerformedLimit = false;
                bool currMaintainerLimit = false;

                foreach (var currMaintenance in maintenances)
                {
                    var currPerformedMaintenance = performedMaintenances.Find(x => x.MaintenanceId == currMaintenance.MaintenanceId);

                    switch (currMaintenance.Type)
                    {
                        case MAINTENANCE_TYPE.COUNTER:
                            // A counter id with no matching PLC entry is treated as a new
                            // CounterModel, with its default Value.
                            currPlcCounter = counters.Find(x => x.Id == currMaintenance.CounterId) ?? new CounterModel();

                            // The PLC counter is divided by 60 and truncated to an int. The
                            // counter value stored at the last performance is then subtracted to
                            // get the time passed, which is compared with the interval converted
                            // by ConvertInMinutes.
                            int machineWorkedTime = (int)(currPlcCounter.Value / 60);

                            int workingCounterTime = 0;
                            if (currPerformedMaintenance != null)
                                workingCounterTime = currPerformedMaintenance.CounterValue;

                            int currTimePassed = machineWorkedTime - workingCounterTime;

                            // Example: a counter of 36000 gives 600, and a last performance at 400
                            // leaves 200 passed. If the interval converts to 1000 minutes,
                            // completion is 200*100/1000 = 20 and the missing time is -(200-1000)
                            // = 800 minutes. Once the time passed exceeds the interval, the
                            // missing time turns negative.
                            currMaintenancePercentageOfCompletion = (currTimePassed * 100) / SupportFunctions.ConvertInMinutes((double)currMaintenance.Interval, (MAINTENANCE_UNIT_OF_MEASURE)currMaintenance.UnitOfMeasure);
                            currMaintenanceMissingDays = TimeSpan.FromMinutes(-1 * (currTimePassed - SupportFunctions.ConvertInMinutes((double)currMaintenance.Interval, (MAINTENANCE_UNIT_OF_MEASURE)currMaintenance.UnitOfMeasure)));

                            break;
                        case MAINTENANCE_TYPE.EXPIRE_DATE:

                            if (currPerformedMaintenance != null)
                            {
                                // Once performed, an expiry-date maintenance counts as complete
                                // with no time left.
                                currMaintenancePercentageOfCompletion = 100;
                                currMaintenanceMissingDays = TimeSpan.Zero;
                            }
                            else
                            {
                                // Otherwise completion is the elapsed share of the
                                // CreationDate-to-Deadline window: created 10 days ago with a
                                // 30-day window gives 33.3 and 20 days missing. A deadline equal
                                // to the creation date divides by zero, and the resulting infinity
                                // or NaN is not below 100, so it shows as 100 percent.
                                currMaintenancePercentageOfCompletion = ((DateTime.Now - currMaintenance.CreationDate).TotalMinutes * 100) / (currMaintenance.Deadline - currMaintenance.CreationDate).TotalMinutes;
                                currMaintenanceMissingDays = currMaintenance.Deadline - DateTime.Now;
                                currPlcCounter = new CounterModel();
                            }

                            break;
                        case MAINTENANCE_TYPE.DATE:
                            // Date maintenances count from the last performed date, or from
                            // creation if never performed.
                            DateTime countDateFrom = currMaintenance.CreationDate;
                            if (currPerformedMaintenance != null)
                                countDateFrom = currPerformedMaintenance.Date;

                            var timeSinceLastPerformed = DateTime.Now.Subtract(countDateFrom);
                            double totalMinutes = timeSinceLastPerformed.TotalMinutes;

                            // Example: if ConvertInMinutes yields 10080 for the interval and 5040
                            // minutes have elapsed, completion is 50 and 5040 minutes are missing.
                            currMaintenancePercentageOfCompletion = (totalMinutes * 100) / SupportFunctions.ConvertInMinutes((double)currMaintenance.Interval, (MAINTENANCE_UNIT_OF_MEASURE)currMaintenance.UnitOfMeasure);
                            currMaintenanceMissingDays = TimeSpan.FromMinutes(-1 * (totalMinutes - SupportFunctions.ConvertInMinutes((double)currMaintenance.Interval, (MAINTENANCE_UNIT_OF_MEASURE)currMaintenance.UnitOfMeasure)));
                            currPlcCounter = new CounterModel();

                            break;
                    }

                    // Both permission flags are reset for every maintenance before they are
                    // recomputed.
                    currPerformedLimit = false;
                    currMaintainerLimit = false;
                    // With a creating user, the signed user gets both edit and perform rights when
                    // CompareUsersRole for the two users on this machine returns 0 or more;
                    // otherwise the user gets neither.
                    if (currMaintenance.UserId != null)
                    {
                        using (var machineUserController = new MachinesUsersController())
                        {
                            if (machineUserController.CompareUsersRole(userId, (int)currMaintenance.UserId, ServerConfig.MachineConfig.MachineId) >= 0)
                                currMaintainerLimit = currPerformedLimit = true;
                        }
                    }
                    else
                    {
                        // Maintenances with no creating user are flagged CreatedByTaldaren below.
                        // They are never editable here, and only a user for whom
                        // UserIsTaldarenAdmin returns true may perform them.
                        using (var machineUserController = new MachinesUsersController())
                        {
                            currMaintainerLimit = machineUserController.UserIsTaldarenAdmin(ServerConfig.MachineConfig.MachineId, userId);
                        }
                    }

                    // The percentage is clamped to 0..100. Values under 100 are floored at 0 and
                    // rounded by Convert.ToInt32, which rounds halves to even: 33.3 becomes 33,
                    // 62.5 becomes 62, -5 becomes 0 and 140 becomes 100. Title is blanked when
                    // there is no creating user.
                    dtoMaintenancesModel.Add(new DTOMaintenanceModel
                    {
                        Id = currMaintenance.MaintenanceId,
                        Title = currMaintenance.UserId == null ? "" : currMaintenance.Title,
                        CreationDate = currMaintenance.CreationDate,
                        Deadline = currMaintenance.Deadline,
                        Description = currMaintenance.Description,
                        Interval = currMaintenance.Interval,
                        LastPerformedDate = currPerformedMaintenance?.Date,
                        Type = currMaintenance.Type.ToString(),
                        UnitOfMeasure = currMaintenance.UnitOfMeasure.ToString(),
                        PercentageOfCompletion = ((currMaintenancePercentageOfCompletion < 100) ? Convert.ToInt32(Math.Max(currMaintenancePercentageOfCompletion, 0)) : 100),
                        MissingDays = currMaintenanceMissingDays,
                        PlcCounter = currPlcCounter.Value,
                        CreatedByTaldaren = currMaintenance.UserId == null,
                        CanEdit = currPerformedLimit,
                        CanPerform = currMaintainerLimit,
                        Maintainer = currPerformedMaintenance?.Maintainer == null ? null : (DTOMessageUserModel)currPerformedMaintenance.Maintainer,
                        LastExpirationDate = currMaintenance.LastExpirationDate
                    }) ;
                }
            }

            return error;
        }

        /// <summary>
        /// Gets the maintenance That are expired but isn't shown 
        /// </summary>
        /// <returns></returns>
        public TaldarenError GetExpiredMaintenances(out List<DTOExpiredMaintenanceModel> expiredMaintenance)
        {
            // Uses the same counter, expiry-date and date rules as GetMaintenancesWithPermissions
            // but keeps only overdue maintenances. As a side effect it records expiration dates in
            // the database.
            expiredMaintenance = new List<DTOExpiredMaintenanceModel>();

            var error = GetMainenancesCounter(out List<CounterModel> counters);
            if (error.IsError())
                return error;

            using (var maintenanceController = new MaintenancesController())
            {
                List<PerformedMaintenanceModel> performedMaintenances = maintenanceController.FindLastPerformedMaintenances();
                List<MaintenanceModel> maintenances = maintenanceController.FindAll();

                foreach (var currMaintenance in maintenances)
                {
                    var currPerformedMaintenance = performedMaintenances.Find(x => x.MaintenanceId == currMaintenance.MaintenanceId);

                    switch (currMaintenance.Type)
                    {
                        case MAINTENANCE_TYPE.COUNTER:
                            var currPlcCounter = counters.Find(x => x.Id == currMaintenance.CounterId) ?? new CounterModel();

                            int workingCounterTime = 0;
                            if (currPerformedMaintenance != null)
                                workingCounterTime = currPerformedMaintenance.CounterValue;

                            // A counter maintenance is overdue once its interval in minutes is at
                            // or below the PLC counter divided by 60, minus the value stored at
                            // the last performance. Equality counts as expired.
                            if (SupportFunctions.ConvertInMinutes((double)currMaintenance.Interval, (MAINTENANCE_UNIT_OF_MEASURE)currMaintenance.UnitOfMeasure) <= (currPlcCounter.Value / 60) - workingCounterTime)
                            {
                                // The expiration time is written only the first time. Later calls
                                // report the stored date instead of the current time, and the
                                // in-memory copy is updated as well so the cast below finds a
                                // value.
                                if (currMaintenance.LastExpirationDate == null)
                                {
                                    maintenanceController.UpdateLastExpirationDate(currMaintenance.MaintenanceId, DateTime.Now);
                                    currMaintenance.LastExpirationDate = DateTime.Now;
                                }

                                expiredMaintenance.Add(new DTOExpiredMaintenanceModel
                                {
                                    Id = currMaintenance.MaintenanceId,
                                    Title = currMaintenance.UserId == null ? "" : currMaintenance.Title,
                                    ExpirationDate = (DateTime)currMaintenance.LastExpirationDate,
                                    CreatedByTaldaren = currMaintenance.UserId == null
                                });
                            }

                            break;
                        case MAINTENANCE_TYPE.EXPIRE_DATE:
                            // A maintenance that is not performed and whose deadline has been
                            // reached, inclusive, is expired. The deadline is written as the
                            // expiration date on every such call, so repeated calls store the same
                            // value.
                            if (currPerformedMaintenance == null && currMaintenance.Deadline <= DateTime.Now)
                            {
                                maintenanceController.UpdateLastExpirationDate(currMaintenance.MaintenanceId, currMaintenance.Deadline);
                                currMaintenance.LastExpirationDate = currMaintenance.Deadline;

                                expiredMaintenance.Add(new DTOExpiredMaintenanceModel
                                {
                                    Id = currMaintenance.MaintenanceId,
                                    Title = currMaintenance.UserId == null ? "" : currMaintenance.Title,
                                    ExpirationDate = currMaintenance.Deadline,
                                    CreatedByTaldaren = currMaintenance.UserId == null
                                });
                            }

                            break;
                        case MAINTENANCE_TYPE.DATE:
                            // As in GetMaintenancesWithPermissions, time counts from the last
                            // performance, or from creation if there is none.
                            DateTime countDateFrom = currMaintenance.CreationDate;
                            if (currPerformedMaintenance != null)
                                countDateFrom = currPerformedMaintenance.Date;

                            var timeSinceLastPerformed = DateTime.Now.Subtract(countDateFrom);
                            double totalMinutes = timeSinceLastPerformed.TotalMinutes;

                            // Overdue when the elapsed minutes reach the interval, equality
                            // included.
                            if (SupportFunctions.ConvertInMinutes((double)currMaintenance.Interval, (MAINTENANCE_UNIT_OF_MEASURE)currMaintenance.UnitOfMeasure) <= totalMinutes)
                            {
                                if (currMaintenance.LastExpirationDate == null)
                                {
                                    // The expiration is set to the moment the interval ran out,
                                    // that is now minus the overrun, which equals countDateFrom
                                    // plus the interval. Example: an interval of 1440 minutes with
                                    // 2000 elapsed gives now minus 560 minutes.
                                    var expDate = DateTime.Now.Subtract(TimeSpan.FromMinutes(totalMinutes - SupportFunctions.ConvertInMinutes((double)currMaintenance.Interval, (MAINTENANCE_UNIT_OF_MEASURE)currMaintenance.UnitOfMeasure)));
                                    maintenanceController.UpdateLastExpirationDate(currMaintenance.MaintenanceId, expDate);

                                    currMaintenance.LastExpirationDate = expDate;
                                }

                                // LastExpirationDate is non-null here, because it was either
                                // already stored or set just above.
                                expiredMaintenance.Add(new DTOExpiredMaintenanceModel
                                {
                                    Id = currMaintenance.MaintenanceId,
                                    Title = currMaintenance.UserId == null ? "" : currMaintenance.Title,
                                    ExpirationDate = (DateTime)currMaintenance.LastExpirationDate,
                                    CreatedByTaldaren = currMaintenance.UserId == null
                                });
                            }

                            break;
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// Gets the userButtons config with the plc values 
        /// </summary>
        /// <param name="softKeys"></param>
        /// <returns></returns>
        public TaldarenError GetUserSoftKeys(out List<DTOUserSoftKeyModel> softKeys)
        {
            // If the PLC returns no keys, the method returns with an empty list even when the
            // configuration defines keys.
            softKeys = new List<DTOUserSoftKeyModel>();
            List<SoftKeysModel> plcSoftKeys = new List<SoftKeysModel>();

            var error = numericalControl.PLC_RUserSoftKeys(ref plcSoftKeys);
            if (error.IsError() || plcSoftKeys.Count == 0) {
                return error;
            }

            // Output follows the configuration order, not the PLC order.
            foreach (UserSoftKeyConfigModel softKey in ServerConfig.SoftKeysConfig)
            {
                if (softKey.Type == SOFTKEY_TYPE.GROUP)
                {
                    // A group expands into one entry per sub key, matched to the PLC by the sub
                    // key's PlcId. These are followed by one entry for the group itself, which
                    // carries only category and visibility and no PLC state.
                    foreach (SubKeysModel subkey in softKey.SubKeys)
                    {
                        // A sub key with no PLC match takes the Active and Value defaults of a new
                        // SoftKeysModel.
                        SoftKeysModel plcSubKey = plcSoftKeys.Find(x => x.Id == subkey.PlcId) ?? new SoftKeysModel();
                        softKeys.Add(new DTOUserSoftKeyModel
                        {
                            Id = subkey.Id,
                            Active = plcSubKey.Active,
                            Category = softKey.Category,
                            Value = plcSubKey.Value
                        });
                    }
                    softKeys.Add(new DTOUserSoftKeyModel
                    {
                        Id = softKey.Id,
                        Category = softKey.Category,
                        Visible = softKey.IsVisible
                    });
                }
                else
                {
                    // A plain key is matched by its PlcId and yields a single entry with both PLC
                    // state and configured visibility.
                    SoftKeysModel plcsoftKey = plcSoftKeys.Find(x => x.Id == softKey.PlcId) ?? new SoftKeysModel();
                    softKeys.Add(new DTOUserSoftKeyModel
                    {
                        Id = softKey.Id,
                        Active = plcsoftKey.Active,
                        Category = softKey.Category,
                        Visible = softKey.IsVisible,
                        Value = plcsoftKey.Value
                    });
                }
            }

            return error;
        }

        /// <summary>
        /// get the nc soft key configs with the plc value
        /// </summary>
        /// <param name="ncSoftKeys"></param>
        /// <returns></returns>
        public TaldarenError GetNcSoftKeys(out List<DTONcSoftKeyModel> ncSoftKeys)
        {
            ncSoftKeys = new List<DTONcSoftKeyModel>();
            List<SoftKeysModel> plcSoftKeys = new List<SoftKeysModel>();

            var error = numericalControl.PLC_RNcSoftKeys(ref plcSoftKeys);
            // As with user keys, an empty PLC list returns no keys at all.
            if (error.IsError() || plcSoftKeys.Count == 0)
            {
                return error;
            }

            foreach (NcSoftKeysModel softKey in ServerConfig.NcSoftKeysConfig)
            {
                // NC soft keys are matched on the configured Id itself, with no separate PLC id. A
                // missing match falls back to a new SoftKeysModel.
                SoftKeysModel plcsoftKey = plcSoftKeys.Find(x => x.Id == softKey.Id) ?? new SoftKeysModel();
                ncSoftKeys.Add(new DTONcSoftKeyModel
                {
                    Id = softKey.Id,
                    Active = plcsoftKey.Active,
                    Value = plcsoftKey.Value
                });
            }

            return error;
        }

        /// <summary>
        /// gets M155 data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public TaldarenError GetM155Data(out List<DTOM155InputModel> data)
        {
            data = new List<DTOM155InputModel>();
            List<M155InputIsNeededModel> buff = new List<M155InputIsNeededModel>();

            var error = numericalControl.PLC_ROperatorInputIsNeeded(ref buff);
            if (error.IsError())
                return error;

            // The mapped list replaces the empty one only after a successful read, and Type is an
            // enum sent as its name.
            data = buff.Select(x => new DTOM155InputModel
            {
                Buttons = x.Buttons,
                IsNeeded = x.IsNeeded,
                Message = x.Message,
                Process = x.Process,
                Type = x.Type.ToString(),
                Value = x.Value
            }).ToList();

            // Returns NO_ERROR rather than the read's result, which has already been checked
            // above.
            return NO_ERROR;
        }
        /// <summary>
        /// gets M154 data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="MTCStatus"></param>
        /// <returns></returns>
        public TaldarenError GetM154Data(out List<M154DataModel> data, out bool MTCStatus)
        {
            // Both out parameters get defaults so they are assigned before the ref call passes
            // them to the PLC read.
            MTCStatus = false;
            data = new List<M154DataModel>();

            return numericalControl.PLC_RM154Data(ref data, ref MTCStatus);
        }

        /// <summary>
        /// writes M154 ack
        /// </summary>
        /// <param name="processId"></param>
        /// <returns></returns>
        public TaldarenError WriteM154Ack(int processId)
        {
            // Pass-through; processId is sent to the PLC as given.
            return numericalControl.PLC_W154ManageAck(processId);
        }

        /// <summary>
        /// gets all scada values and aggregate into scada viewmodels
        /// </summary>
        /// <param name="schemasToRead"></param>
        /// <param name="scadas"></param>
        /// <returns></returns>
        public TaldarenError ReadScadasData(List<ScadaSchemaModel> schemasToRead, out List<DTOScadaModel> scadas)
        {
            // Schemas are read in input order and each Id at most once, so a later schema whose Id
            // has already been read is skipped even if its content differs. With an empty input
            // the result is NO_ERROR and an empty list.
            TaldarenError error = NO_ERROR;
            scadas = new List<DTOScadaModel>();
            var readSchemas = new List<int>();

            foreach (var schema in schemasToRead)
            {
                if (!readSchemas.Contains(schema.Id))
                {
                    // The first failing schema stops the loop, and scadas then holds the schemas
                    // read before it.
                    error = ReadScadaData(schema, out DTOScadaModel val);
                    if (error.IsError())
                        return error;
                    scadas.Add(val);
                    readSchemas.Add(schema.Id);
                }
            }
            return error;
        }

        public TaldarenError ReadScadaData(ScadaSchemaModel scadaSchema, out DTOScadaModel scadaValue)
        {
            TaldarenError error = NO_ERROR;
            // Identity fields are copied from the schema, while every state value comes from a PLC
            // memory read at the index named by the component.
            scadaValue = new DTOScadaModel
            {
                Id = scadaSchema.Id,
                Name = scadaSchema.Name,
                IsInProductionPage = scadaSchema.IsInProductionPage,
                Buttons = new List<DTOScadaButtonModel>(),
            };

            // Layers are processed in order, and their components are appended to one flat list
            // per kind, so each list mixes the ids of all layers.
            foreach (var layer in scadaSchema.Layers)
            {
                // buff and value are reused for every read in the layer; each read overwrites them
                // before they are converted.
                object buff = null;
                object value = null;

                // indx runs up to the longest component list of the layer, and each kind is
                // handled only where it has an element at that index. Example: 2 buttons and 5
                // labels give indices 0 to 4, with buttons read only at 0 and 1.
                for (int indx = 0; indx < GetMaxCountBetweenLayerComponents(layer); indx++)
                {
                    #region LABELS
                    // A label without MemEnabledIndex is always visible and needs no PLC read.
                    // Otherwise its visibility is the boolean read from that index.
                    if (layer.Labels.ElementAtOrDefault(indx) != null)
                        if (layer.Labels[indx].MemEnabledIndex != null)
                        {
                            error = numericalControl.PLC_RScadaValue(layer.Labels[indx].MemEnabledIndex, SCADA_MEM_TYPE.BOOL, ref buff);
                            if (error.IsError())
                                return error;

                            scadaValue.Labels.Add(new DTOScadaLabelModel
                            {
                                Id = layer.Labels[indx].Id,
                                IsVisible = Convert.ToBoolean(buff)
                            });
                        }
                        else
                        {

                            scadaValue.Labels.Add(new DTOScadaLabelModel
                            {
                                Id = layer.Labels[indx].Id,
                                IsVisible = true
                            });

                        }
                    #endregion

                    #region BUTTONS
                    if (layer.Buttons.ElementAtOrDefault(indx) != null)
                    {
                        // A button's enabled state is the boolean read from its
                        // Status.MemEnabledIndex.
                        error = numericalControl.PLC_RScadaValue(layer.Buttons[indx].Status.MemEnabledIndex, SCADA_MEM_TYPE.BOOL, ref buff);
                        if (error.IsError())
                            return error;

                        scadaValue.Buttons.Add(new DTOScadaButtonModel
                        {
                            Id = layer.Buttons[indx].Id,
                            IsEnabled = Convert.ToBoolean(buff)
                        });
                    }
                    #endregion

                    #region IMAGES
                    if (layer.Images.ElementAtOrDefault(indx) != null)
                    {
                        error = numericalControl.PLC_RScadaValue(layer.Images[indx].Status.MemVisibleIndex, SCADA_MEM_TYPE.BOOL, ref buff);
                        if (error.IsError())
                            return error;

                        // Negate inverts the boolean read, so an image can be shown while its PLC
                        // bit is false.
                        bool negate = layer.Images[indx].Status.Negate;

                        scadaValue.Images.Add(new DTOScadaImageModel
                        {
                            Id = layer.Images[indx].Id,
                            IsVisible = negate ? !Convert.ToBoolean(buff) : Convert.ToBoolean(buff)
                        });

                    }
                    #endregion
                    #region PROGRESS BAR
                    if (layer.ProgressBars.ElementAtOrDefault(indx) != null)
                    {

                        // Progress bar values are read as a single byte, so after Convert.ToByte
                        // they range from 0 to 255.
                        error = numericalControl.PLC_RScadaValue(layer.ProgressBars[indx].MemValueIndex, SCADA_MEM_TYPE.BYTE, ref buff);
                        if (error.IsError())
                            return error;

                        scadaValue.ProgressBars.Add(new DTOScadaProgressBarModel
                        {
                            Id = layer.ProgressBars[indx].Id,
                            Value = Convert.ToByte(buff),
                        });
                    }
                    #endregion
                    #region INPUTS
                    // Inputs whose Status.Action equals read, in any letter case, are
                    // display-only: the value is read with the type named in Status.Type and sent
                    // with IsEnabled false. Action must be non-null because ToLower is called on
                    // it.
                    if (layer.Inputs.ElementAtOrDefault(indx) != null)
                        if (layer.Inputs.ElementAtOrDefault(indx) != null && layer.Inputs[indx].Status.Action.ToLower() == "read")
                        {
                            SCADA_MEM_TYPE memType = SupportFunctions.GetMemTypeFromString(layer.Inputs[indx].Status.Type);
                            error = numericalControl.PLC_RScadaValue(layer.Inputs[indx].Status.MemValueIndex, memType, ref value);
                            if (error.IsError())
                                return error;
                            // Only FLOAT values are rounded, to Status.Round decimals: 3.14159
                            // with Round 2 becomes 3.14. Round must lie between 0 and 15, or
                            // Math.Round throws.
                            if (memType == SCADA_MEM_TYPE.FLOAT)
                                value = Math.Round(Convert.ToDouble(value), layer.Inputs[indx].Status.Round);

                            scadaValue.Inputs.Add(new DTOScadaInputModel
                            {
                                Id = layer.Inputs[indx].Id,
                                Value = new DTOScadaValueModel
                                {
                                    IsEnabled = false,
                                    Value = value
                                }
                            });
                        }

                        else
                        {
                            // Any other action makes the input editable: its enabled flag is read
                            // first, then its value, and this path does no rounding.
                            error = numericalControl.PLC_RScadaValue(layer.Inputs[indx].Status.MemEnabledIndex, SCADA_MEM_TYPE.BOOL, ref buff);
                            if (error.IsError())
                                return error;
                            SCADA_MEM_TYPE memType = SupportFunctions.GetMemTypeFromString(layer.Inputs[indx].Status.Type);
                            error = numericalControl.PLC_RScadaValue(layer.Inputs[indx].Status.MemValueIndex, memType, ref value);
                            if (error.IsError())
                                return error;
                            scadaValue.Inputs.Add(new DTOScadaInputModel
                            {
                                Id = layer.Inputs[indx].Id,
                                Value = new DTOScadaValueModel
                                {
                                    IsEnabled = Convert.ToBoolean(buff),
                                    Value = value
                                }

                            });
                        }
                    #endregion
                }
            }

            return error;
        }

        /// <summary>
        /// write nc soft key click
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TaldarenError PutNcSoftKeyClick(uint id)
        {
            // Pass-through of the NC soft key id to the PLC write.
            return numericalControl.PLC_WNcSoftKey(id);
        }

        /// <summary>
        /// write user soft key click
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TaldarenError PutUserSoftKeyClick(uint id)
        {
            // Pass-through of the user soft key id to the PLC write.
            return numericalControl.PLC_WUserSoftKey(id);
        }

        /// <summary>
        /// write refresh alarm
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TaldarenError RefreshAlarm(uint id)
        {
            // Asks the PLC to refresh the single message with this id.
            return numericalControl.PLC_WRefreshMessage(id);
        }
        /// <summary>
        /// write alarm restore
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TaldarenError RestoreAlarm(uint id)
        {
            // Asks the PLC to restore the message with this id.
            return numericalControl.PLC_WRestoreMessage(id);
        }
        /// <summary>
        /// write refresh all alarms
        /// </summary>
        /// <returns></returns>
        public TaldarenError RefreshAllAlarms()
        {
            // Refreshes every PLC message in one call.
            return numericalControl.PLC_WRefreshAllMessages();
        }

        /// <summary>
        /// writes process to be selected
        /// </summary>
        /// <param name="procNumber"></param>
        /// <returns></returns>
        public TaldarenError PutSelectProcess(ushort procNumber)
        {
            // The process number is passed unchecked; GetProcessesData numbers processes from 1.
            return numericalControl.PROC_WSelectProcess(procNumber);
        }
        /// <summary>
        /// writes axis to be selected
        /// </summary>
        /// <param name="axisId"></param>
        /// <returns></returns>
        public TaldarenError PutSelectAxis(byte axisId)
        {
            // The axis id is passed to the NC unchecked.
            return numericalControl.AXES_WSelectAxis(axisId);
        }

        /// <summary>
        /// writes override 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public TaldarenError PutOverride(uint id, string action)
        {
            // Only the exact lower-case string plus selects PLUS. Any other action, including Plus
            // or null, selects MINUS.
            HEAD_OVERRIDE_SIGN sign = HEAD_OVERRIDE_SIGN.MINUS;
            if (action == "plus")
                sign = HEAD_OVERRIDE_SIGN.PLUS;

            return numericalControl.PLC_WHeadOverride(id, sign);
        }
        /// <summary>
        /// write power on data 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public TaldarenError PutPowerOnData(uint id)
        {
            // The flag written together with the id is always true.
            return numericalControl.PLC_WPowerOnData(id, true);
        }

        /// <summary>
        /// sets the active language (the nc language is left unchanged)
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public TaldarenError SetActiveLanguage(CultureInfo language)
        {
            // No NC call is made and the language argument is ignored, so the result is always
            // NO_ERROR.
            return NO_ERROR;
        }

        /// <summary>
        /// set active screen
        /// </summary>
        /// <param name="screen"></param>
        /// <returns></returns>
        public TaldarenError SetActiveScreen(short screen)
        {
            // The short is cast directly to Nc.SCREEN_PAGE; C# allows values that name no member
            // of that enum, and they are passed on as they are.
            return numericalControl.NC_SetScreenVisible((Nc.SCREEN_PAGE)screen);
        }

        /// <summary>
        /// writes M155 data
        /// </summary>
        /// <param name="process"></param>
        /// <param name="responseValue"></param>
        /// <returns></returns>
        public TaldarenError WriteM155Data(int process, double responseValue)
        {
            // Pass-through of the operator's response for the given process.
            return numericalControl.PLC_WOperatorInputResponse(process, responseValue);
        }

        /// <summary>
        /// writes the scada
        /// </summary>
        /// <param name="memIndex"></param>
        /// <param name="memType"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public TaldarenError WriteScada(string memIndex, SCADA_MEM_TYPE memType, object value)
        {
            // Pass-through; memIndex and memType must match the ones used when the same value is
            // read.
            return numericalControl.PLC_WScadaValue(memIndex, memType, value);
        }

        private int GetMaxCountBetweenLayerComponents(ScadaSchemaLayerModel layer)
        {
            // Returns the largest count among the layer's component lists. Example: 2 buttons, 5
            // labels, 3 images and no inputs or progress bars give 5. ReadScadaData calls it on
            // every loop test, so the counts are recomputed each time.
            int max = layer.Buttons.Count();
            if (layer.Labels.Count() > max)
                max = layer.Labels.Count();
            if (layer.Labels.Count() > max)
                max = layer.Labels.Count();
            if (layer.Images.Count() > max)
                max = layer.Images.Count();
            if (layer.Inputs.Count() > max)
                max = layer.Inputs.Count();
            if (layer.ProgressBars.Count() > max)
                max = layer.ProgressBars.Count();

            return max;
        }


        /// <summary>
        /// Manages the TALDAREN candies system
        /// </summary>
        /// <returns></returns>
        public TaldarenError ManageCandies()
        {
            // se non e giorno di gestir return
            if (!CandiesController.IsTimeToMangeCandies())
                return NO_ERROR;

            // read nc macnumber
            string machine_number = "0";
            // Once CandiesController allows the run, the NC machine number is read; both licence
            // copies are checked against it.
            var error = numericalControl.NC_RMachineNumber(ref machine_number);

            if (error.IsError())
                return error;

            // int.Parse throws if the NC machine number is not a plain integer, so the check stops
            // here rather than returning a TaldarenError.
            int macParsed = int.Parse(machine_number);

            // leggo il valore della candy
            int candyFromPlc = 0;
            // The candy read from the PLC is split by CandiesController into a licence value, a
            // machine number and a counter.
            error = numericalControl.PLC_RCandy(ref candyFromPlc);
            if (error.IsError())
                return error;
            long lincValue = 0;
            int macnumberPlusData = 0;
            long counterPC = 0;
            var dataFromLincense = CandiesController.GetDataFromLincense(candyFromPlc, out lincValue, out macnumberPlusData, out counterPC);

            // The PLC copy counts as valid only when its decoded machine number equals the NC's; a
            // mismatch forces false whatever the decoder returned.
            var valid_by_license = (macParsed == macnumberPlusData) ? dataFromLincense : false;
            long lastValue = 0;
            int macnumberFromPC = 0;
            long counterFromPc = 0;
            // The PC-held copy is read and checked against the NC machine number in the same way.
            var dataFromPC = CandiesController.GetPCLincense(out lastValue, out macnumberFromPC, out counterFromPc);

            var valid = (macParsed == macnumberFromPC) ? dataFromPC : false;
                        
            // ElaborateLincense weighs both validity flags, counters and values, and yields a date
            // dt plus whether to write it. dt is also used by the expiring-soon check below,
            // whether or not it is written.
            CandiesController.ElaborateLincense(valid, valid_by_license, counterFromPc, counterPC, lastValue, lincValue, out DateTime dt, out bool toSet);
            if (toSet)
            {
                // WriteCandy is void, so this step has no result to check and the method continues
                // either way.
                WriteCandy(dt, macParsed);

            }

            // expiring soon bit setting
            bool expiredBit = false;
            // The PLC's expiring bit is written only when ElaborateExpiredBit asks for a change,
            // and then with the value it returns.
            error = numericalControl.PLC_RExpiredCandy(ref expiredBit);
            if (error.IsError())
                return error;

            bool toSetExpiredBit;
            if(CandiesController.ElaborateExpiredBit(dt, expiredBit, out toSetExpiredBit))
            {
                error = numericalControl.PLC_WExpiredCandy(toSetExpiredBit);
                if (error.IsError())
                    return error;
            }
            
            // Reaching the end returns NO_ERROR, not the result of the last read.
            return NO_ERROR;
        }
        public void WriteCandy(DateTime value, int machNumber)
        {
            var ticks = value.Ticks;
            // Integer division of ticks gives whole days since DateTime.MinValue and drops the
            // time of day, so midday on day 3 gives 3.
            long dateValue = ticks / TimeSpan.TicksPerDay;
            // The PC copy is stored first, then the PLC value is built from the same machine
            // number and day count. int.Parse throws if SetLincenseFromData returns text that is
            // not an int.
            CandiesController.SetPCLincense(machNumber, dateValue);
            int candyToWrite = int.Parse(CandiesController.SetLincenseFromData(machNumber, dateValue));
            // The TaldarenError of this PLC write is discarded.
            numericalControl.PLC_WCandy(candyToWrite);
        }

        /// <summary>
        /// Read Head Timer
        /// </summary>
        /// <param name="Head"></param>
        /// <param name="hour"></param>
        /// <returns></returns>
        public bool ReadHeadWTime(int Head, out uint hour)
        {
            hour = 0;
            // The TaldarenError is reduced to a bool, and hour stays 0 on failure.
            if (numericalControl.PLC_RWorkedTimeHead(Head, ref hour).IsError())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reset Head Timer
        /// </summary>
        /// <param name="Head"></param>
        /// <returns></returns>
        public bool ResetHeadWTime(int Head)
        {
            // Only success or failure is kept, and the PLC error detail is dropped.
            if (numericalControl.PLC_WResetWorkedTimeHead(Head).IsError())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Read Machine Timer
        /// </summary>
        /// <param name="hour"></param>
        /// <returns></returns>
        public bool ReadMachineWTime(out uint hour)
        {
            // hour is set to 0 so it is assigned before the ref read.
            hour = 0;
            if (numericalControl.PLC_RWorkedTimeMachine(ref hour).IsError())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reset Machine Timer
        /// </summary>
        /// <param name="hour"></param>
        /// <returns></returns>
        public bool ResetMachineWTime(uint hour)
        {
            // The hour argument is passed straight to the PLC reset call.
            if (numericalControl.PLC_WResetWorkedTimeMachine(hour).IsError())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reset Machine Counter
        /// </summary>
        /// <param name="counter"></param>
        /// <returns></returns>
        public bool ResetMaintenanceCounter(uint counter)
        {
            // counter is passed to the PLC reset as given.
            if (numericalControl.PLC_WResetMachineCounters(counter).IsError())
            {
                return false;
            }
            return true;
        }
    }
}
