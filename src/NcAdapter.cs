/*
 * Wraps a numerical control driver, chosen from ServerConfig.NcConfig.NcVendor, and turns its raw
 * reads into DTO models for axes, alarms, processes, soft keys, operator input requests, SCADA
 * screens and maintenance deadlines. The constructor creates the shared numericalControl instance,
 * and every method calls it afterwards. Most methods check the CmsError of each read and return at
 * the first failure, so an out parameter may be partly filled when an error comes back.
 * Maintenance methods combine PLC counters with rows from MaintenancesController and user roles
 * from MachinesUsersController. SCADA reads branch on the vendor: one path reads each address in
 * turn, and the other batches addresses into two bulk reads and maps the values back by object
 * tag.
 */
using CMS_CORE_Library;
using CMS_CORE_Library.Demo;
using CMS_CORE_Library.Fanuc;
using CMS_CORE_Library.Models;
using CMS_CORE_Library.Models.DataStructures;
using CMS_CORE_Library.Osai;
using CMS_CORE_Library.Siemens;
using Step.Config;
using Step.Database.Controllers;
using Step.Model.ConfigModels;
using Step.Model.DTOModels;
using Step.Model.DTOModels.AlarmModels;
using Step.Model.DTOModels.MaintenanceModels;
using Step.Model.DTOModels.Scada;
using Step.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Step.NC
{
    public partial class NcAdapter : IDisposable
    {

        /// <summary>
        /// The driver every method talks to. It is created once in the constructor and kept for the
        /// adapter's lifetime, and it is null when the vendor string matches no case in
        /// SetNumericalControl.
        /// </summary>
        public Nc numericalControl;

        /// <summary>
        /// The driver is chosen from configuration at construction, so the vendor setting must be
        /// loaded before an adapter is created. A later change to the setting does not affect an
        /// adapter that already exists.
        /// </summary>
        public NcAdapter()
            => numericalControl = SetNumericalControl();

        /// <summary>
        /// Public list of value changes in the shape SetValueHistoricalArray maintains: entries are
        /// grouped by Head id and appended oldest first.
        /// </summary>
        public List<DTOHistoricalArrayModel> HistoricalArray = new List<DTOHistoricalArrayModel>();


        /// <summary>
        /// Closes the connection when the adapter is released, except when the vendor string is the
        /// one that selects Nc_Siemens; in that case the connection is left open.
        /// </summary>
        public void Dispose()
        {
            if (ServerConfig.NcConfig.NcVendor != "SIEMENS")
                numericalControl.NC_Disconnect();
        }

        /// <summary>
        /// Unlike Dispose, this disconnects for every vendor.
        /// </summary>
        public void Disconnect()
        {
            numericalControl.NC_Disconnect();
        }

        /// <summary>
        /// Nc_Demo gets the configured IP and port. Nc_Fanuc and Nc_Osai get the IP, the port and
        /// 2000. Nc_Siemens gets only 2000. Matching is exact and case-sensitive, so a vendor
        /// string in another letter case falls to default and yields null.
        /// </summary>
        public Nc SetNumericalControl()
        {
            switch (ServerConfig.NcConfig.NcVendor)
            {
                case "DEMO":
                    return new Nc_Demo(ServerConfig.NcConfig.NcIpAddress, ServerConfig.NcConfig.NcPort);
                case "FANUC":
                    return new Nc_Fanuc(ServerConfig.NcConfig.NcIpAddress, ServerConfig.NcConfig.NcPort, 2000);
                case "SIEMENS":
                    return new Nc_Siemens(2000);
                case "OSAI":
                    return new Nc_Osai(ServerConfig.NcConfig.NcIpAddress, ServerConfig.NcConfig.NcPort, 2000);
                default:
                    return null;
            }

        }

        /// <summary>
        /// Connects only when the driver reports no connection. When already connected it returns
        /// null rather than a CmsError, so callers must treat both null and a no-error result as
        /// success.
        /// </summary>
        public CmsError Connect()
        {
            if (!numericalControl.NC_IsConnected())
                return numericalControl.NC_Connect();
            return null;
        }


        /// <summary>
        /// Collects positions for every process, numbered from 1 up to the count the NC reports. It
        /// stops at the first failing process and returns that error, with the processes read
        /// before it left in axes. With a count of 0 the list stays empty and the result of the
        /// count read is returned.
        /// </summary>
        public CmsError GetAxesPositions(out List<DTOAxesModel> axes)
        {
            axes = new List<DTOAxesModel>();
            ushort processesNumber = 0;
            CmsError result;

            result = numericalControl.NC_RProcessesNum(ref processesNumber);
            if (result.errorCode != 0)
                return result;

            // The bound is inclusive because process numbers start at 1. Example: a count of 3
            // reads processes 1, 2 and 3.
            for (ushort i = 1; i <= processesNumber; i++)
            {
                DTOAxesModel processAxis;
                result = GetAxesPositionsByProcess(i, out processAxis);
                if (result.errorCode != 0)
                    return result;
                axes.Add(processAxis);
            }

            return result;
        }

        /// <summary>
        /// Reads positions only for the process the NC reports as selected. A selected number of 0
        /// means none is selected: axes stays an empty model and the result of the selection read
        /// is returned.
        /// </summary>
        public CmsError GetAxesPositionsBySelectedProcess(out DTOAxesModel axes)
        {
            axes = new DTOAxesModel();
            ushort selectedProcessNumber = 0;
            CmsError result = numericalControl.PROC_RSelectedProcess(ref selectedProcessNumber);
            if (result.IsError())
                return result;

            if (selectedProcessNumber > 0)
                result = GetAxesPositionsByProcess(selectedProcessNumber, out axes);
            return result;
        }

        /// <summary>
        /// Fills the four position sets of one process in a fixed order: interpolated, machine,
        /// programmed, then distance to go. Each read writes straight into a field of axes through
        /// ref, so on a failure the fields read before it are already set.
        /// </summary>
        public CmsError GetAxesPositionsByProcess(ushort processNum, out DTOAxesModel axes)
        {
            axes = new DTOAxesModel();
            CmsError result;

            result = numericalControl.AXES_RInterpPosition(processNum, ref axes.interpolated);
            if (result.errorCode != 0)
                return result;
            result = numericalControl.AXES_RMachinePosition(processNum, ref axes.machine);
            if (result.errorCode != 0)
                return result;
            result = numericalControl.AXES_RProgrPosition(processNum, ref axes.programmePos);
            if (result.errorCode != 0)
                return result;
            result = numericalControl.AXES_RDistanceToGo(processNum, ref axes.toGo);
            if (result.errorCode != 0)
                return result;
            return result;
        }

        /// <summary>
        /// Names come from the selected process only, and with none selected (0) the list stays
        /// empty. The Type of each AxisModel is turned into its enum name as text for the DTO.
        /// </summary>
        public CmsError ReadAxisData(out List<DTOAxisNameModel> axesNames)
        {
            axesNames = new List<DTOAxisNameModel>();
            var axesMachineName = new List<AxisModel>();
            CmsError result;

            ushort selectedProcessNumber = 0;
            result = numericalControl.PROC_RSelectedProcess(ref selectedProcessNumber);
            if (result.IsError())
                return result;

            if (selectedProcessNumber != 0)
            {
                
                result = numericalControl.AXES_RAxesNames(selectedProcessNumber, ref axesMachineName);
                axesNames = axesMachineName.Select(x => new DTOAxisNameModel()
                    {
                        Id = x.Id,
                        Name = x.Name,
                        IsSelectable = x.IsSelectable,
                        Type = x.Type.ToString()
                    }).ToList();
            }

            return result;
        }

        /// <summary>
        /// Hands watchdog handling to the driver in a single call and returns its result unchanged.
        /// </summary>
        public CmsError ManageWatchdog()
        {
            return numericalControl.PLC_RWManageWatchdog();
        }

        /// <summary>
        /// Builds the NC identity block through a fixed sequence of reads and returns at the first
        /// failure, so genericData may be partly filled. The machine model comes from ServerConfig
        /// rather than from the NC.
        /// </summary>
        public CmsError GetNcGenericData(out DTONcGenericDataModel genericData)
        {
            genericData = new DTONcGenericDataModel(ServerConfig.MachineConfig.Model);
            CmsError result;

            DateTime actualDateTime = new DateTime();
            result = numericalControl.NC_RDateTime(ref actualDateTime);
            if (result.errorCode != 0)
                return result;
            genericData.DateTime = actualDateTime;

            // Starts as English before the driver reads the NC language into it. Only the
            // two-letter ISO code is kept, so a culture such as it-IT becomes "it".
            CultureInfo language = new CultureInfo("en");
            result = numericalControl.NC_RLanguage(ref language);
            if (result.errorCode != 0)
                return result;
            genericData.Language = language.TwoLetterISOLanguageName;

            // The string str is reused for several reads, and each result is copied into its field
            // before the next read starts.
            string str = "";
            result = numericalControl.NC_RSerialNumber(ref str);
            if (result.errorCode != 0)
                return result;
            genericData.SerialNumber = str;

            result = numericalControl.NC_RSoftwareVersion(ref str);
            if (result.errorCode != 0)
                return result;
            genericData.NcSoftwareVersion = str;

            result = numericalControl.NC_RModelName(ref str);
            if (result.errorCode != 0)
                return result;
            genericData.NcModel = str;

            // MachineNumberHasLetters from configuration tells the driver how to read the number.
            // If the result is null or empty, it is replaced by "0000".
            result = numericalControl.NC_RMachineNumber(ServerConfig.NcConfig.MachineNumberHasLetters, ref str);
            if (result.errorCode != 0)
                return result;
            if (string.IsNullOrEmpty(str)) str = "0000";
            genericData.CmsMachineIdNumber = str;

            ushort processesNumber = 0;
            // This read is checked with IsError() rather than errorCode; the other reads in this
            // method compare errorCode with 0.
            result = numericalControl.NC_RProcessesNum(ref processesNumber);
            if (result.IsError())
                return result;
            genericData.ProcessNumber = processesNumber;

            // Parsed from configuration against the formats in Constants.DATE_FORMATS and adjusted
            // to UTC. DateTime.ParseExact throws FormatException when no format matches, and that
            // exception leaves this method instead of turning into a CmsError.
            genericData.InstallationDate = DateTime.ParseExact(ServerConfig.NcConfig.InstallationDate, Constants.DATE_FORMATS, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

            // Fixed text, not read from the PLC.
            genericData.PlcVersion = "1.0.0";

            // str still holds the machine number at this point, and the driver is expected to
            // overwrite it with the unit.
            result = numericalControl.NC_RUnitOfMeasure(ref str);
            if (result.errorCode != 0)
                return result;
            genericData.UnitOfMeasurement = str;

            // The server version comes from SupportFunctions, not from the NC.
            genericData.ServerVersion = SupportFunctions.GetSoftwareVersionAndBuildDate();

            return result;
        }

        /// <summary>
        /// Gathers three alarm groups in order: NC-wide alarms, then alarms for each process from 1
        /// to the process count, then PLC messages. A failing read returns at once with the groups
        /// gathered so far. Each timestamp is the server's DateTime.Now at the moment of reading,
        /// not a time taken from the NC.
        /// </summary>
        public CmsError GetNcAlarms(out DTOAlarmsModel alarms)
        {
            alarms = new DTOAlarmsModel();
            var alarmsModel = new List<AlarmModel>();
            CmsError result;

            result = numericalControl.NC_RActiveAlarms(ref alarmsModel);
            if (result.errorCode != 0)
                return result;

            // NC-wide and process alarms are never marked restorable here, so RestorationIsEnabled
            // is always false for them.
            foreach (var alarmModel in alarmsModel)
            {
                alarms.NcAlarms.Add(new GenericAlarmModel()
                {
                    Id = alarmModel.Id,
                    Message = alarmModel.Message,
                    DateTime = DateTime.Now,
                    RestorationIsEnabled = false
                });
            }

            ushort processesNumber = 0;
            result = numericalControl.NC_RProcessesNum(ref processesNumber);
            if (result.errorCode != 0)
                return result;

            for (ushort i = 1; i <= processesNumber; i++)
            {
                result = numericalControl.PROC_RActiveAlarms(i, ref alarmsModel);
                if (result.IsError())
                    return result;
                foreach (var alarmModel in alarmsModel)
                {
                    alarms.ProcessAlarms.Add(new ProcessAlarmModel()
                    {
                        Id = alarmModel.Id,
                        Message = alarmModel.Message,
                        Process = alarmModel.Process,
                        DateTime = DateTime.Now,
                        RestorationIsEnabled = false
                    });
                }
            }

            // PLC messages use their own model type and go into a separate list with warning and
            // restoration fields.
            var plcAlarmsModel = new List<PlcAlarmModel>();
            result = numericalControl.PLC_RActiveMessages(ref plcAlarmsModel);
            if (result.IsError())
                return result;

            bool restorationIsEnabled = false;

            foreach (var plcAlarm in plcAlarmsModel)
            {
                // The restoration permission comes from InitialAlarmsConfig, matched on PlcId, and
                // a message with no configuration entry gets false. The if/else sets the flag on
                // every pass, so no value carries over from the previous message.
                var initialAlarm = ServerConfig.InitialAlarmsConfig.Where(x => x.PlcId == plcAlarm.Id).FirstOrDefault();
                if (initialAlarm == null)
                    restorationIsEnabled = false;
                else
                    restorationIsEnabled = initialAlarm.RestoreIsActive;

                // RestorationIsActive is the state reported by the PLC, while RestorationIsEnabled
                // is the permission taken from configuration.
                alarms.PlcAlarms.Add(new DTOPlcAlarmModel()
                {
                    Id = plcAlarm.Id,
                    IsWarning = plcAlarm.IsWarning,
                    Process = plcAlarm.Process,
                    RestorationIsActive = plcAlarm.RestorationIsActive,
                    DateTime = DateTime.Now,
                    RestorationIsEnabled = restorationIsEnabled
                });
            }

            return result;
        }

        /// <summary>
        /// Reads the pre and post power-on data as one PLC structure and then reads the axis reset
        /// data into the result. The result of the axis reset read is what the method returns.
        /// </summary>
        public CmsError GetPowerOnData(out DTOPowerOnDataModel resultPowerOnData)
        {
            resultPowerOnData = new DTOPowerOnDataModel();
            // Both nested models are created before the read so the driver receives non-null
            // targets to fill.
            PreAndPostPowerOnModel powerOnData = new PreAndPostPowerOnModel()
            {
                PostPowerOn = new PostPowerOnModel(),
                PrePowerOn = new PrePowerOnModel()
            };
            CmsError result = numericalControl.PLC_RPowerOnData(ref powerOnData);

            if (result.IsError())
                return result;

            resultPowerOnData.PrePowerOn = powerOnData.PrePowerOn;
            resultPowerOnData.PostPowerOn = powerOnData.PostPowerOn;

            result = numericalControl.PLC_RAxesResetData(ref resultPowerOnData.AxisReset);

            return result;
        }

        /// <summary>
        /// Builds the process panel: one ProcessModel for each process, the first selected process,
        /// whether any process is running, and then data tied to the selected process and axis. A
        /// failing read returns at once with processesData partly filled.
        /// </summary>
        public CmsError GetProcessesData(out DTOProcessesDataModel processesData)
        {
            processesData = new DTOProcessesDataModel();

            ushort processesNumber = 0;
            CmsError result = numericalControl.NC_RProcessesNum(ref processesNumber);
            if (result.errorCode != 0)
                return result;

            // Reused for every status read, and reset to Ready whenever a process is neither
            // running nor paused.
            PROC_STATUS processStatus = PROC_STATUS.Ready;

            for (ushort i = 1; i <= processesNumber; i++)
            {
                var processData = new ProcessDataModel();
                result = numericalControl.PROC_RStatusAndData(i, ref processData);
                if (result.IsError()) return result;

                processesData.processes.Add(new ProcessModel()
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

                // SelectedProcess at 0 means none has been found yet, so a later process flagged
                // as selected never replaces an earlier one. CanLoadProgram is taken from that
                // same first selected process.
                if (processData.IsSelected && processesData.SelectedProcess == 0)
                {
                    processesData.SelectedProcess = (ushort)processData.Id;
                    processesData.CanLoadProgram = processData.CanLoadProgram;
                }

                // Once one process is running or paused, the rest are not queried.
                if (!processesData.IsRunning)
                {
                    result = numericalControl.PROC_RStatus(i, ref processStatus);
                    if (result.IsError()) return result;
                    // Pause counts as running. Example: with statuses Ready, Pause and Running,
                    // IsRunning becomes true at process 2, and the status of process 3 is not
                    // read.
                    if (processStatus == PROC_STATUS.Running || processStatus == PROC_STATUS.Pause)
                        processesData.IsRunning = true;
                    else
                        processStatus = PROC_STATUS.Ready;
                }
            }

            // The reads below use SelectedProcess as found in the loop. If no process was flagged
            // as selected, 0 is passed to them.
            result = numericalControl.AXES_RSelectedAxis(ref processesData.SelectedAxis);
            if (result.IsError()) return result;

            var processQueue = new QueueStatusModel();
            result = numericalControl.FILES_RQueueDataByProcess(ref processQueue, processesData.SelectedProcess);
            if (result.IsError()) return result;

            var processSelectedData = new SelectedProcessData();
            result = numericalControl.PROC_RSelectedProcessData(processesData.SelectedProcess, ref processSelectedData);
            if (result.IsError()) return result;

            // Starts as "mm" before the driver fills in the NC unit.
            var unitOfMeasure = "mm";
            result = numericalControl.NC_RUnitOfMeasure(ref unitOfMeasure);
            if (result.IsError()) return result;

            // All fields below are copied only after every read has succeeded, so on an error none
            // of the queue or selected-process data is set.
            processesData.QueueStatus = processQueue.Status;
            processesData.StartStopQueueEnabled = processQueue.StartStopQueueEnabled;
            processesData.ActiveOrigin = processSelectedData.Origin;
            processesData.ActiveOffsetId = processSelectedData.ActiveOffsetId;
            processesData.ProcessMessage = processSelectedData.ProcessMessage;
            processesData.RapidOverride = processSelectedData.RapidOverride;
            processesData.WorkOverride = processSelectedData.WorkOverride;
            processesData.offsetData = processSelectedData.OffsetData;
            processesData.UnitMeasure = unitOfMeasure;
            processesData.FeedOverride = processSelectedData.FeedOverride;

            return result;
        }

        /// <summary>
        /// Asks the PLC which functions are accessible and maps them to runtime functionalities
        /// through the database. The mapping runs only when the returned list is non-null and
        /// non-empty. The CmsError from the read is returned in every case, and when the list is
        /// empty functionsAccessList stays empty.
        /// </summary>
        public CmsError GetFunctionsMappedWithNC(out List<DTORuntimeFunctionalityModel> functionsAccessList)
        {
            functionsAccessList = new List<DTORuntimeFunctionalityModel>();
            List<FunctionalityModel> plcFunctionsAccess = null;
            CmsError result = numericalControl.PLC_RFunctionAccess(ref plcFunctionsAccess);
            if (plcFunctionsAccess == null || plcFunctionsAccess.Count == 0)
                return result;
            using (var functionsAccessController = new FunctionsAccessController())
            {
                functionsAccessList = functionsAccessController.GetFunctionsMappedWithPlc(plcFunctionsAccess);
            }
            return result;
        }

        /// <summary>
        /// Starts counters as an empty list before the driver fills it from the PLC maintenance
        /// counters.
        /// </summary>
        public CmsError GetMainenancesCounter(out List<CounterModel> counters)
        {
            counters = new List<CounterModel>();
            return numericalControl.PLC_RMachineCounters(ref counters);
        }

        /// <summary>
        /// Builds the full permission-aware list for userId and picks the entry whose Id matches
        /// maintenanceId. dTOMaintenance is null on an error or when no entry matches.
        /// </summary>
        public CmsError GetMaintenanceDataById(int maintenanceId, int userId, out DTOMaintenanceModel dTOMaintenance)
        {
            dTOMaintenance = null;
            CmsError result;
            List<DTOMaintenanceModel> maintenances;
            result = GetMaintenancesWithPermissions(out maintenances, userId);
            if (result.IsError())
                return result;

            // Ids are compared with ==, and if more than one entry matched, the first in database
            // order would be taken.
            dTOMaintenance = maintenances.Where(x => x.Id == maintenanceId).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// For each stored maintenance, works out the completion percentage, remaining time and PLC
        /// counter according to its type, and then the user's rights to edit and perform it. The
        /// PLC counters are read first, and an error there returns before any database access.
        /// </summary>
        public CmsError GetMaintenancesWithPermissions(out List<DTOMaintenanceModel> dtoMaintenancesModel, int userId)
        {
            dtoMaintenancesModel = new List<DTOMaintenanceModel>();
            CmsError result;
            List<CounterModel> counters;

            result = GetMainenancesCounter(out counters);
            if (result.IsError())
                return result;

            using (var maintenancesController = new MaintenancesController())
            {
                // Both queries run once, before the loop; each maintenance is then matched in
                // memory to its latest performed record.
                var lastPerformedMaintenances = maintenancesController.FindLastPerformedMaintenances();
                var maintenances = maintenancesController.FindAll();

                // These locals are declared outside the loop, so each task sees the previous
                // task's values when its branch does not set them. An unmatched Type keeps every value.
                double completionPercentage = 0;
                TimeSpan timeOfCompletion = new TimeSpan();
                CounterModel counter = new CounterModel();
                uint plcCounter = 0;
                bool canEdit = false;
                bool canPerform = false;

                foreach (var currMaintenance in maintenances)
                {
                    // The latest performed record for this maintenance, or null if it was never
                    // performed.
                    var performedMaintenance = lastPerformedMaintenances.Find(x => x.MaintenanceId == currMaintenance.MaintenanceId);
                    switch (currMaintenance.Type)
                    {
                        case Constants.MAINTENANCE_TYPE.TIME:
                            // A CounterId with no PLC counter reads as a counter of 0.
                            counter = counters.Find(x => x.Id == currMaintenance.CounterId) ?? new CounterModel();
                            // The counter value is divided by 60 to give minutes, with integer
                            // division, so 7250 gives 120.
                            uint counterValueInMin = counter.Value / 60;
                            int counterValueAtLastMaintenance = 0;
                            if (performedMaintenance != null)
                                counterValueAtLastMaintenance = performedMaintenance.CounterValue;
                            // PlcCounter is the counter converted into the maintenance's own unit
                            // and rounded up.
                            plcCounter = (uint)Math.Ceiling(SupportFunctions.ConvertInUmeas(counterValueInMin, currMaintenance.UnitOfMeasure.Value));
                            // Example: a counter of 120 min, 60 min at the last maintenance and an
                            // interval that converts to 600 min give a completion of (60*100)/600
                            // = 10. The remaining time is -(60 - 600) = 540 minutes.
                            completionPercentage = ((counterValueInMin-counterValueAtLastMaintenance) * 100) / SupportFunctions.ConvertInMinutes(currMaintenance.Interval.Value, currMaintenance.UnitOfMeasure.Value);
                            timeOfCompletion = TimeSpan.FromMinutes(-1 * ((counterValueInMin-counterValueAtLastMaintenance) - SupportFunctions.ConvertInMinutes(currMaintenance.Interval.Value, currMaintenance.UnitOfMeasure.Value)));
                            break;

                        // A performed date-type maintenance counts as done, at 100% with no time
                        // left. Otherwise the completion is the share of the creation-to-deadline
                        // span that has passed; for example, 10 days into a 30-day span gives
                        // about 33.3. The remaining time is the deadline minus now, which is
                        // negative once the deadline has passed.
                        case Constants.MAINTENANCE_TYPE.DATE:
                            counter = new CounterModel();
                            plcCounter = 0;
                            if (performedMaintenance != null)
                            {
                                completionPercentage = 100;
                                timeOfCompletion = TimeSpan.Zero;
                            }
                            else
                            {
                                completionPercentage = ((DateTime.Now - currMaintenance.CreationDate).TotalMinutes * 100) / (currMaintenance.Deadline - currMaintenance.CreationDate).TotalMinutes;
                                timeOfCompletion = currMaintenance.Deadline - DateTime.Now;
                            }
                            break;

                        // Measures the time since the last performance, or since creation if it
                        // was never performed, against the interval. Example: performed 3 days ago
                        // with a 7-day interval gives about 42.9% and 4 days left; at 9 days it
                        // gives over 100% and minus 2 days.
                        case Constants.MAINTENANCE_TYPE.FREQ:
                            var maintenancePerformDate = currMaintenance.CreationDate;
                            if (performedMaintenance != null)
                                maintenancePerformDate = performedMaintenance.Date;
                            double minutesPassedSinceLastMaintenance = DateTime.Now.Subtract(maintenancePerformDate).TotalMinutes;
                            completionPercentage = minutesPassedSinceLastMaintenance * 100 / SupportFunctions.ConvertInMinutes(currMaintenance.Interval.Value, currMaintenance.UnitOfMeasure.Value);
                            timeOfCompletion = TimeSpan.FromMinutes(-1 * (minutesPassedSinceLastMaintenance - SupportFunctions.ConvertInMinutes(currMaintenance.Interval.Value, currMaintenance.UnitOfMeasure.Value)));
                            counter = new CounterModel();
                            plcCounter = 0;
                            break;
                    }

                    // Rights are cleared for each maintenance before any are granted, so rights
                    // never carry over from the previous one.
                    canEdit = canPerform = false;
                    using (var machinesUsersController = new MachinesUsersController())
                    {
                        // For a maintenance created by a user, CompareUsersRole on this machine
                        // decides. A result of 0 or more grants both editing and performing.
                        if (currMaintenance.UserId != null)
                        {
                            var comparedMachineRole = machinesUsersController.CompareUsersRole(userId, (int)currMaintenance.UserId, ServerConfig.MachineConfig.MachineId);
                            if (comparedMachineRole >= 0)
                                canPerform = canEdit = true;
                        }
                        else
                        {
                            // A maintenance with no UserId is never editable. It can be performed
                            // only by a user for whom UserIsCmsAdmin is true on this machine.
                            canEdit = false;
                            canPerform = machinesUsersController.UserIsCmsAdmin(ServerConfig.MachineConfig.MachineId, userId);
                        }
                    }

                    if (performedMaintenance != null)
                    {
                        // A latest record with ControlWord -2 is dropped only here, after the
                        // percentage and remaining time were already computed from it. It still
                        // shapes those values, but LastPerformedDate and Maintainer come out null.
                        if (performedMaintenance.ControlWord == -2)
                        {
                            performedMaintenance = null;
                        }
                    }
                    // The title is blanked for maintenances with no UserId. PercentageOfCompletion
                    // is clamped to 0..100 and rounded by Convert.ToInt32, so -5.2 becomes 0, 42.6
                    // becomes 43 and 130 becomes 100.
                    dtoMaintenancesModel.Add(new DTOMaintenanceModel()
                    {
                        Id = currMaintenance.MaintenanceId,
                        Title = currMaintenance.UserId == null ? "" : currMaintenance.Title,
                        CreationDate = currMaintenance.CreationDate,
                        Deadline = currMaintenance.Deadline,
                        Description = currMaintenance.Description,
                        Interval = currMaintenance.Interval,
                        LastExpirationDate = currMaintenance.LastExpirationDate,
                        LastPerformedDate = performedMaintenance?.Date,
                        Type = currMaintenance.Type.ToString(),
                        UnitOfMeasure = currMaintenance.UnitOfMeasure.ToString(),
                        PercentageOfCompletion = (completionPercentage < 100) ? Convert.ToInt32(Math.Max(completionPercentage, 0)) : 100,
                        MissingDays = timeOfCompletion,
                        PlcCounter = plcCounter,
                        OriginalPlcCounter = counter.Value,
                        CreatedByCms = currMaintenance.UserId == null,
                        CanEdit = canEdit,
                        CanPerform = canPerform,
                        Maintainer = performedMaintenance?.Maintainer == null ? null : (DTOMessageUserModel)performedMaintenance.Maintainer
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Lists maintenances whose interval or deadline has passed and records when each one
        /// expired. It uses the same counter read and database rows as
        /// GetMaintenancesWithPermissions, but checks no permissions. A counter read error returns
        /// before any database access.
        /// </summary>
        public CmsError GetExpiredMaintenances(out List<DTOExpiredMaintenanceModel> expiredMaintenance)
        {
            expiredMaintenance = new List<DTOExpiredMaintenanceModel>();
            CmsError result;
            List<CounterModel> counters;

            result = GetMainenancesCounter(out counters);
            if (result.IsError())
                return result;

            using (var maintenancesController = new MaintenancesController())
            {
                var lastPerformedMaintenances = maintenancesController.FindLastPerformedMaintenances();
                var maintenances = maintenancesController.FindAll();
                foreach (var currMaintenance in maintenances)
                {
                    var performedMaintenance = lastPerformedMaintenances.Find(x => x.MaintenanceId == currMaintenance.MaintenanceId);
                    switch (currMaintenance.Type)
                    {
                        case Constants.MAINTENANCE_TYPE.TIME:
                            {
                                // A CounterId with no matching PLC counter reads as a default
                                // CounterModel.
                                CounterModel counter = counters.Find(x => x.Id == currMaintenance.CounterId) ?? new CounterModel();
                                int counterValueAtLastMaintenance = 0;
                                if (performedMaintenance != null)
                                    counterValueAtLastMaintenance = performedMaintenance.CounterValue;

                                // Expired when the interval in minutes is no more than the counter
                                // minutes since the last maintenance. Example: a 600-min interval
                                // with a counter of 700 min and 60 at the last maintenance gives
                                // 640, which is at least 600, so it is expired.
                                if (SupportFunctions.ConvertInMinutes(currMaintenance.Interval.Value, currMaintenance.UnitOfMeasure.Value) <= (counter.Value / 60) - counterValueAtLastMaintenance)
                                {
                                    // The expiration date is stored only the first time. The
                                    // in-memory copy is updated too, so the DateTime cast below
                                    // never sees null.
                                    if (currMaintenance.LastExpirationDate == null)
                                    {
                                        maintenancesController.UpdateLastExpirationDate(currMaintenance.MaintenanceId, DateTime.Now);
                                        currMaintenance.LastExpirationDate = DateTime.Now;
                                    }
                                    expiredMaintenance.Add(new DTOExpiredMaintenanceModel()
                                    {
                                        Id = currMaintenance.MaintenanceId,
                                        ExpirationDate = (DateTime)currMaintenance.LastExpirationDate,
                                        CreatedByCms = currMaintenance.UserId == null,
                                        Title = currMaintenance.UserId == null ? "" : currMaintenance.Title
                                    });
                                }
                            }
                            break;

                        case Constants.MAINTENANCE_TYPE.DATE:
                            // A date-type maintenance that has been performed even once is never
                            // reported as expired.
                            if (performedMaintenance != null)
                            {
                                break;
                            }
                            // Once the deadline has passed, LastExpirationDate is set to the
                            // deadline on every call, not only the first, and the deadline is
                            // reported as the expiration date.
                            if (currMaintenance.Deadline <= DateTime.Now)
                            {
                                maintenancesController.UpdateLastExpirationDate(currMaintenance.MaintenanceId, currMaintenance.Deadline);
                                currMaintenance.LastExpirationDate = currMaintenance.Deadline;
                                expiredMaintenance.Add(new DTOExpiredMaintenanceModel()
                                {
                                    Id = currMaintenance.MaintenanceId,
                                    ExpirationDate = currMaintenance.Deadline,
                                    CreatedByCms = currMaintenance.UserId == null,
                                    Title = currMaintenance.UserId == null ? "" : currMaintenance.Title
                                });
                            }
                            break;

                        case Constants.MAINTENANCE_TYPE.FREQ:
                            // The start point is the creation date until the maintenance has been
                            // performed once, and then the date of the latest performance.
                            var maintenancePerformDate = currMaintenance.CreationDate;
                            if (performedMaintenance != null)
                                maintenancePerformDate = performedMaintenance.Date;
                            double minutesPassedSinceLastMaintenance = DateTime.Now.Subtract(maintenancePerformDate).TotalMinutes;
                            // Expired once the minutes elapsed since the start point reach the
                            // interval in minutes.
                            if (SupportFunctions.ConvertInMinutes(currMaintenance.Interval.Value, currMaintenance.UnitOfMeasure.Value) <= minutesPassedSinceLastMaintenance)
                            {
                                if (currMaintenance.LastExpirationDate == null)
                                {
                                    // Back-dates the expiration to the moment the interval ran
                                    // out: now minus the overshoot, which equals the start point
                                    // plus the interval. Example: performed 10 days ago with a
                                    // 7-day interval is an overshoot of 3 days, so the expiration
                                    // is 3 days ago.
                                    var expirationDate = DateTime.Now.Subtract(TimeSpan.FromMinutes(minutesPassedSinceLastMaintenance - SupportFunctions.ConvertInMinutes(currMaintenance.Interval.Value, currMaintenance.UnitOfMeasure.Value)));
                                    maintenancesController.UpdateLastExpirationDate(currMaintenance.MaintenanceId, expirationDate);
                                    currMaintenance.LastExpirationDate = expirationDate;
                                }
                                expiredMaintenance.Add(new DTOExpiredMaintenanceModel()
                                {
                                    Id = currMaintenance.MaintenanceId,
                                    ExpirationDate = (DateTime)currMaintenance.LastExpirationDate,
                                    CreatedByCms = currMaintenance.UserId == null,
                                    Title = currMaintenance.UserId == null ? "" : currMaintenance.Title
                                });
                            }
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds user soft keys in configuration order, taking their state from the PLC. When the
        /// PLC read fails or returns no keys, the result is returned with an empty list, so none of
        /// the configured keys appear.
        /// </summary>
        public CmsError GetUserSoftKeys(out List<DTOUserSoftKeyModel> softKeys)
        {
            softKeys = new List<DTOUserSoftKeyModel>();
            var softKeysModel = new List<SoftKeysModel>();

            CmsError result = numericalControl.PLC_RUserSoftKeys(ref softKeysModel);
            if (result.IsError() || softKeysModel.Count == 0)
                return result;

            foreach (var softKey in ServerConfig.SoftKeysConfig)
            {
                // A group is emitted as its sub keys first, each with PLC state and the group's
                // category. These are followed by one entry for the group itself, which carries
                // only Id, Category and Visible.
                if (softKey.Type == Constants.SOFTKEY_TYPE.GROUP)
                {
                    foreach (var subkey in softKey.SubKeys)
                    {
                        // A configured key with no PLC entry reads as inactive, with no value.
                        var plcSoftKey = softKeysModel.Find(x => x.Id == subkey.PlcId) ?? new SoftKeysModel();
                        softKeys.Add(new DTOUserSoftKeyModel()
                        {
                            Id = subkey.Id,
                            Active = plcSoftKey.Active,
                            Category = softKey.Category,
                            Value = plcSoftKey.Value,
                        });
                    }
                    softKeys.Add(new DTOUserSoftKeyModel()
                    {
                        Id = softKey.Id,
                        Category = softKey.Category,
                        Visible = softKey.IsVisible,
                    });
                    continue;
                }
                else
                {
                    // A plain key is matched to its PLC entry by PlcId, and an unmatched key reads
                    // as a default SoftKeysModel.
                    var plcSoftKey = softKeysModel.Find(x => x.Id == softKey.PlcId) ?? new SoftKeysModel();
                    softKeys.Add(new DTOUserSoftKeyModel()
                    {
                        Id = softKey.Id,
                        Active = plcSoftKey.Active,
                        Category = softKey.Category,
                        Visible = softKey.IsVisible,
                        Value = plcSoftKey.Value,
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the same pattern as GetUserSoftKeys for NC soft keys, without groups or
        /// visibility. A failed read or an empty PLC list leaves ncSoftKeys empty.
        /// </summary>
        public CmsError GetNcSoftKeys(out List<DTONcSoftKeyModel> ncSoftKeys)
        {
            ncSoftKeys = new List<DTONcSoftKeyModel>();
            var softKeysModel = new List<SoftKeysModel>();

            CmsError result = numericalControl.PLC_RNcSoftKeys(ref softKeysModel);
            if (result.IsError() || softKeysModel.Count == 0)
                return result;

            foreach (var softKey in ServerConfig.NcSoftKeysConfig)
            {
                // The PLC entry is matched on the configured key's own Id, not on a separate
                // PlcId.
                var plcSoftKey = softKeysModel.Find(x => x.Id == softKey.Id) ?? new SoftKeysModel();

                ncSoftKeys.Add(new DTONcSoftKeyModel()
                {
                    Id = softKey.Id,
                    Active = plcSoftKey.Active,
                    Value = plcSoftKey.Value
                });
            }

            return result;
        }

        /// <summary>
        /// Appends value to the history of one id only when it differs from that id's latest entry.
        /// Before that check, if the id already has 50 entries the oldest one is removed, so a
        /// repeated value can still shrink a full history to 49. Example: if the history for id 3
        /// ends with 7, value 7 adds nothing and value 8 adds an entry stamped with DateTime.Now.
        /// </summary>
        void SetValueHistoricalArray(List<DTOHistoricalArrayModel> histArr, int value, int id)
        {
            if (histArr.Where(x => x.Head == id).ToList().Count >= 50)
            {
                var oldestEntry = histArr.Where(x => x.Head == id).FirstOrDefault();
                histArr.Remove(oldestEntry);
            }
            // An id with no history counts as -1, so a first value of -1 is never stored.
            int previousValue = histArr.Where(x => x.Head == id).LastOrDefault() == null ? -1 : histArr.Where(x => x.Head == id).LastOrDefault().Value;
            if (previousValue != value)
            {
                DTOHistoricalArrayModel newHistArrModel = new DTOHistoricalArrayModel();
                newHistArrModel.Head = id;
                newHistArrModel.Value = value;
                newHistArrModel.TimeStamp = DateTime.Now;
                histArr.Add(newHistArrModel);
            }
        }

        /// <summary>
        /// Maps each operator input request to a DTO, with its Type given as text. After a
        /// successful read it returns a new no-error result instead of the driver's own result.
        /// </summary>
        public CmsError GetM155Data(out List<DTOM155InputModel> data)
        {
            data = new List<DTOM155InputModel>();
            var m155Data = new List<M155InputIsNeededModel>();
            CmsError result = numericalControl.PLC_ROperatorInputIsNeeded(ref m155Data);
            if (result.IsError())
                return result;
            
            data = m155Data.Select(x => new DTOM155InputModel()
            {
                Buttons = x.Buttons,
                IsNeeded = x.IsNeeded,
                Message = x.Message,
                Process = x.Process,
                Type = x.Type.ToString(),
                Value = x.Value
            }).ToList();
            return CmsError.CreateNoError();
        }

        /// <summary>
        /// Keeps only PLC messages whose Id has an entry in InputsOperatorConfig and drops the
        /// rest. Id and Type come from configuration, while Process and Value come from the PLC.
        /// </summary>
        public CmsError GetM156Data(out List<DTOM156InputModel> data)
        {
            data = new List<DTOM156InputModel>();
            var m156Data = new List<M156InputIsNeededModel>();
            CmsError result = numericalControl.PLC_RM156Data(ref m156Data);
            if (result.IsError())
                return result;
            if (m156Data.Count() > 0)
            {
                foreach (var m156Message in m156Data)
                {
                    InputOperatorConfigModel m156Config = ServerConfig.InputsOperatorConfig.Where(x => m156Message.Id == x.Id).FirstOrDefault();
                    // Maps each configured button key to the text of that key, so the configured
                    // values are not used. Buttons is null when the configuration lists no
                    // buttons.
                    var buttons = m156Config?.Buttons?.ToDictionary(x => x.Key, x => x.Key.ToString());

                    if (m156Config != null)
                    {
                        data.Add(new DTOM156InputModel()
                        {
                            Id = m156Config.Id,
                            isM156 = true,
                            Buttons = buttons,
                            Type = m156Config.Type,
                            Process = m156Message.Process,
                            Value = m156Message.Value
                        });
                    }
                }
            }
            return CmsError.CreateNoError();
        }

        /// <summary>
        /// Copies the countdown state of each process into DTOs, and after a successful read
        /// returns a new no-error result.
        /// </summary>
        public CmsError GetM157Data(out List<DTOM157DataModel> data)
        {
            data = new List<DTOM157DataModel>();
            var m157Data = new List<M157DataModel>();
            CmsError result = numericalControl.PLC_RM157Data(ref m157Data);
            if (result.IsError())
                return result;

            data = m157Data.Select(x => new DTOM157DataModel()
            {
                CountdownIsActive = x.CountdownIsActive,
                Process = x.Process,
                Timer = x.Timer,
                TimerInputNeeded = x.TimerInputNeeded
            }).ToList();
            return CmsError.CreateNoError();
        }

        /// <summary>
        /// Both outputs start at defaults, and the driver fills them in one read.
        /// </summary>
        public CmsError GetM154Data(out List<M154DataModel> data, out bool MTCStatus)
        {
            MTCStatus = false;
            data = new List<M154DataModel>();

            return numericalControl.PLC_RM154Data(ref data, ref MTCStatus);
        }

        /// <summary>
        /// Acknowledges the M154 request of one process on the PLC and returns the driver's result.
        /// </summary>
        public CmsError WriteM154Ack(int processId)
        {

            return numericalControl.PLC_W154ManageAck(processId);
        }

        /// <summary>
        /// Reads each schema once: a schema whose Id was already read is skipped, so the first
        /// schema with a given Id wins. The first failure returns with the schemas read so far in
        /// scadas.
        /// </summary>
        public CmsError ReadScadasData(List<ScadaSchemaModel> schemasToRead, out List<DTOScadaModel> scadas)
        {
            CmsError result = CmsError.CreateNoError();
            scadas = new List<DTOScadaModel>();
            var readAddresses = new List<int>();

            foreach (var schema in schemasToRead)
            {
                DTOScadaModel scada = new DTOScadaModel();
                if (!readAddresses.Contains(schema.Id))
                {
                    result = ReadScadaData(schema, out scada);
                    if (result.IsError())
                        return result;
                    scadas.Add(scada);
                    readAddresses.Add(schema.Id);
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the per-address path or, for the vendor that selects Nc_Siemens, the batched path.
        /// On success it returns a new no-error result; on an error it returns the failing result,
        /// with scadaValue as the path left it.
        /// </summary>
        public CmsError ReadScadaData(ScadaSchemaModel schema, out DTOScadaModel scadaValue)
        {
            if (ServerConfig.NcConfig.NcVendor != "SIEMENS")
            {
                CmsError result = ReadNcScada(schema, out scadaValue);
                if (result.IsError())
                    return result;
            }
            else
            {
                CmsError result = ReadSiemensScadaSiemens(schema, out scadaValue);
                if (result.IsError())
                    return result;
            }
            return CmsError.CreateNoError();
        }

        #region ScadaRead

        /// <summary>
        /// Walks each layer by index across its five component lists and reads one PLC address per
        /// component in turn. Within each output list, entries keep the order of the layers and of
        /// the index. Any failing read returns at once with the components read so far.
        /// </summary>
        public CmsError ReadNcScada(ScadaSchemaModel scadaSchema, out DTOScadaModel scadaValue)
        {
            CmsError result = CmsError.CreateNoError();

            scadaValue = new DTOScadaModel()
            {
                Id = scadaSchema.Id,
                Name = scadaSchema.Name,
                IsInProductionPage = scadaSchema.IsInProductionPage,
                Buttons = new List<DTOScadaButtonModel>(),
            };

            foreach (var layer in scadaSchema.Layers)
            {
                // value and inputValue are reused across iterations. If a read leaves the ref
                // untouched, the previous element's value carries over.
                object value = null, inputValue = null;

                // Index i visits the i-th element of every list, and ElementAtOrDefault skips
                // lists shorter than i, so lists of different lengths can share one loop.
                for (int i = 0; i < GetMaxCountBetweenLayerComponents(layer); i++)
                {
                    if (layer.Labels.ElementAtOrDefault(i) != null)
                    {
                        // A label with no enable address is always visible and needs no read.
                        if (layer.Labels[i].MemEnabledIndex != null)
                        {
                            result = numericalControl.PLC_RScadaValue(layer.Labels[i].MemEnabledIndex, SCADA_MEM_TYPE.Bool, ref value);
                            if (result.IsError())
                                return result;
                            scadaValue.Labels.Add(new DTOScadaLabelModel()
                            {
                                Id = layer.Labels[i].Id,
                                IsVisible = Convert.ToBoolean(value)
                            });
                        }
                        else
                        {
                            scadaValue.Labels.Add(new DTOScadaLabelModel()
                            {
                                Id = layer.Labels[i].Id,
                                IsVisible = true
                            });
                        }
                    }

                    if (layer.Buttons.ElementAtOrDefault(i) != null)
                    {
                        result = numericalControl.PLC_RScadaValue(layer.Buttons[i].Status.MemEnabledIndex, SCADA_MEM_TYPE.Bool, ref value);
                        if (result.IsError())
                            return result;
                        scadaValue.Buttons.Add(new DTOScadaButtonModel()
                        {
                            Id = layer.Buttons[i].Id,
                            IsEnabled = Convert.ToBoolean(value)
                        });
                    }

                    if (layer.Images.ElementAtOrDefault(i) != null)
                    {
                        result = numericalControl.PLC_RScadaValue(layer.Images[i].Status.MemVisibleIndex, SCADA_MEM_TYPE.Bool, ref value);
                        if (result.IsError())
                            return result;
                        // Negate inverts the visibility bit, so a true bit hides the image.
                        bool negate = layer.Images[i].Status.Negate;
                        scadaValue.Images.Add(new DTOScadaImageModel()
                        {
                            Id = layer.Images[i].Id,
                            IsVisible = negate ? !Convert.ToBoolean(value) : Convert.ToBoolean(value)
                        });
                    }

                    if (layer.ProgressBars.ElementAtOrDefault(i) != null)
                    {
                        // The value is read as 16-bit and passed to Convert.ToByte, which throws
                        // OverflowException above 255, so bar values must stay within 0..255.
                        result = numericalControl.PLC_RScadaValue(layer.ProgressBars[i].MemValueIndex, SCADA_MEM_TYPE.Uint16, ref value);
                        if (result.IsError())
                            return result;
                        scadaValue.ProgressBars.Add(new DTOScadaProgressBarModel()
                        {
                            Id = layer.ProgressBars[i].Id,
                            Value = Convert.ToByte(value)
                        });
                    }

                    if (layer.Inputs.ElementAtOrDefault(i) != null)
                    {
                        // Read-only inputs are never enabled and need only their value. A
                        // floating-point value is rounded to Round decimals, so 3.14159 with Round
                        // 2 gives 3.14.
                        if (layer.Inputs[i].Status.Action.ToLower() == Constants.SCADA_ACTION.READ)
                        {
                            SCADA_MEM_TYPE memType = SupportFunctions.GetMemTypeFromString(layer.Inputs[i].Status.Type);
                            result = numericalControl.PLC_RScadaValue(layer.Inputs[i].Status.MemValueIndex, memType, ref inputValue);
                            if (result.IsError()) return result;
                            if(memType==SCADA_MEM_TYPE.Floating)
                            {
                                inputValue = Math.Round(Convert.ToDouble(inputValue), layer.Inputs[i].Status.Round);
                            }
                            scadaValue.Inputs.Add(new DTOScadaInputModel()
                            {
                                Id = layer.Inputs[i].Id,
                                Value = new DTOScadaValueModel()
                                {
                                    IsEnabled = false,
                                    Value = inputValue
                                }
                            });
                        }
                        else
                        {
                            // Other actions read an enable bit and then the value, and the value
                            // is not rounded on this path.
                            result = numericalControl.PLC_RScadaValue(layer.Inputs[i].Status.MemEnabledIndex, SCADA_MEM_TYPE.Bool, ref value);
                            if (result.IsError())
                                return result;

                            SCADA_MEM_TYPE memType = SupportFunctions.GetMemTypeFromString(layer.Inputs[i].Status.Type);
                            result = numericalControl.PLC_RScadaValue(layer.Inputs[i].Status.MemValueIndex, memType, ref inputValue);
                            if (result.IsError())
                                return result;

                            scadaValue.Inputs.Add(new DTOScadaInputModel()
                            {
                                Id = layer.Inputs[i].Id,
                                Value = new DTOScadaValueModel()
                                {
                                    IsEnabled = Convert.ToBoolean(value),
                                    Value = inputValue
                                }
                            });
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Collects the bool addresses of labels, buttons and images into one list and the
        /// addresses of inputs into another, reads each list in a single driver call, and then maps
        /// the values back by tag. Progress bars are read one at a time during the walk. Labels
        /// with no address are added during the walk, so they come before the batched labels in the
        /// output.
        /// </summary>
        public CmsError ReadSiemensScadaSiemens(ScadaSchemaModel scadaSchema, out DTOScadaModel scadaValue)
        {
            var scadaObjects = new List<ScadaObjectModel>();
            var inputObjects = new List<ScadaObjectModel>();
            CmsError ret;
            scadaValue = new DTOScadaModel()
            {
                Id = scadaSchema.Id,
                Name = scadaSchema.Name,
                IsInProductionPage = scadaSchema.IsInProductionPage,
                Buttons = new List<DTOScadaButtonModel>(),
            };

            foreach (var layer in scadaSchema.Layers)
            {
                // Used only for progress bar reads; every other component takes its value from the
                // batch reads.
                object scadaValSiemens = null;

                for (int i = 0; i < GetMaxCountBetweenLayerComponents(layer); i++)
                {
                    if (layer.Labels.ElementAtOrDefault(i) != null)
                    {
                        if (layer.Labels[i].MemEnabledIndex != null)
                        {
                            ScadaSchemaLabelModel label = layer.Labels[i];
                            // ObjectType tags each entry so the switch after the batch read knows
                            // which output list it belongs to.
                            scadaObjects.Add(new ScadaObjectModel()
                            {
                                Id = label.Id,
                                Address = label.MemEnabledIndex,
                                MemType = SCADA_MEM_TYPE.Bool,
                                Round = 0,
                                Action = Constants.SCADA_ACTION.READ,
                                ObjectType = (int)Constants.SCADA_OBJECT_VALUE.Object
                            });
                        }
                        else
                        {
                            scadaValue.Labels.Add(new DTOScadaLabelModel()
                            {
                                Id = layer.Labels[i].Id,
                                IsVisible = true
                            });
                        }
                    }
                    if (layer.Buttons.ElementAtOrDefault(i) != null)
                    {
                        ScadaSchemaButtonModel button = layer.Buttons[i];
                        scadaObjects.Add(new ScadaObjectModel()
                        {
                            Id = button.Id,
                            Address = button.Status.MemEnabledIndex,
                            MemType = SCADA_MEM_TYPE.Bool,
                            Round = 0,
                            Action = Constants.SCADA_ACTION.READ,
                            ObjectType = (int)Constants.SCADA_OBJECT_VALUE.Button
                        });

                    }

                    if (layer.Images.ElementAtOrDefault(i) != null)
                    {
                        bool negate = layer.Images[i].Status.Negate;
                        ScadaSchemaImageModel image = layer.Images[i];
                        // The negate flag travels in the tag, as ImageNeg instead of Image, rather
                        // than in a separate field.
                        scadaObjects.Add(new ScadaObjectModel()
                        {
                            Id = image.Id,
                            Address = image.Status.MemVisibleIndex,
                            MemType = SCADA_MEM_TYPE.Bool,
                            Round = 0,
                            Action = Constants.SCADA_ACTION.READ,
                            ObjectType = negate ? (int)Constants.SCADA_OBJECT_VALUE.ImageNeg : (int)Constants.SCADA_OBJECT_VALUE.Image
                        });
                    }

                    if (layer.ProgressBars.ElementAtOrDefault(i) != null)
                    {
                        // A failing progress bar read returns before either batch read runs, so no
                        // batched component appears in scadaValue.
                        ret = numericalControl.PLC_RScadaValue(layer.ProgressBars[i].MemValueIndex, SCADA_MEM_TYPE.Uint16, ref scadaValSiemens);
                        if (ret.IsError())
                            return ret;
                        scadaValue.ProgressBars.Add(new DTOScadaProgressBarModel()
                        {
                            Id = layer.ProgressBars[i].Id,
                            Value = Convert.ToByte(scadaValSiemens)
                        });
                    }

                    if (layer.Inputs.ElementAtOrDefault(i) != null)
                    {
                        ScadaSchemaInputModel input = layer.Inputs[i];
                        SCADA_MEM_TYPE memType = SupportFunctions.GetMemTypeFromString(input.Status.Type);
                        // Both entries of an input keep its Round and Action; only the value entry
                        // uses the configured memory type, while the enable entry is always Bool.
                        inputObjects.Add(new ScadaObjectModel()
                        {
                            Id = input.Id,
                            Address = input.Status.MemValueIndex,
                            MemType = memType,
                            Round = input.Status.Round,
                            Action = input.Status.Action,
                        });

                        inputObjects.Add(new ScadaObjectModel()
                        {
                            Id = input.Id,
                            Address = input.Status.MemEnabledIndex,
                            MemType = SCADA_MEM_TYPE.Bool,
                            Round = input.Status.Round,
                            Action = input.Status.Action,
                        });
                    }
                }
            }

            // Inputs are read before the other objects. The mapping below takes each Value from
            // the lists as they stand after these two calls.
            ret = numericalControl.PLC_RScadaSiemens(ref inputObjects);
            if (ret.IsError())
                return ret;

            ret = numericalControl.PLC_RScadaSiemens(ref scadaObjects);
            if (ret.IsError())
                return ret;

            for (int i = 0; i < scadaObjects.Count(); i++)
            {
                ScadaObjectModel so = scadaObjects[i];

                // Entries with any other tag are ignored.
                switch (so.ObjectType)
                {
                    case (int)Constants.SCADA_OBJECT_VALUE.Button:
                        scadaValue.Buttons.Add(new DTOScadaButtonModel()
                        {
                            Id = so.Id,
                            IsEnabled = Convert.ToBoolean(so.Value)
                        });
                        break;
                    case (int)Constants.SCADA_OBJECT_VALUE.Image:
                    case (int)Constants.SCADA_OBJECT_VALUE.ImageNeg:
                        scadaValue.Images.Add(new DTOScadaImageModel()
                        {
                            Id = so.Id,
                            IsVisible = so.ObjectType == (int)Constants.SCADA_OBJECT_VALUE.ImageNeg ? !Convert.ToBoolean(so.Value) : Convert.ToBoolean(so.Value)
                        });
                        break;
                    case (int)Constants.SCADA_OBJECT_VALUE.Object:
                        scadaValue.Labels.Add(new DTOScadaLabelModel()
                        {
                            Id = so.Id,
                            IsVisible = Convert.ToBoolean(so.Value)
                        });
                        break;
                    default: break;
                }
            }
            // inputObjects holds pairs in a fixed order: the value read, then the enabled bit of the
            // same input. The step of 2 depends on both being added together. An odd count drops
            // the last item.
            for (int i = 0; i < inputObjects.Count() - 1; i += 2)
            {
                ScadaObjectModel so = inputObjects[i];
                ScadaObjectModel soEn = inputObjects[i + 1];
                // A read-only input is never enabled; for any other action, the enable bit of the
                // paired entry decides.
                scadaValue.Inputs.Add(new DTOScadaInputModel()
                {
                    Id = so.Id,
                    Value = new DTOScadaValueModel()
                    {
                        IsEnabled = so.Action.ToLower() != Constants.SCADA_ACTION.READ && Convert.ToBoolean(soEn.Value),
                        Value = so.Value
                    }
                });
            }   

            return ret;
        }
        #endregion ScadaRead

        #region ScadaWrite

        /// <summary>
        /// Sends a click for one NC soft key id to the PLC.
        /// </summary>
        public CmsError PutNcSoftKeyClick(uint id)
        {
            return numericalControl.PLC_WNcSoftKey(id);
        }


        /// <summary>
        /// Sends a click for one user soft key id to the PLC.
        /// </summary>
        public CmsError PutUserSoftKeyClick(uint id)
        {
            return numericalControl.PLC_WUserSoftKey(id);
        }

        #endregion ScadaWrite

        #region AlarmsWrite
        /// <summary>
        /// Asks the PLC to refresh one message by id.
        /// </summary>
        public CmsError RefreshAlarm(uint id)
        {
            return numericalControl.PLC_WRefreshMessage(id);
        }

        /// <summary>
        /// Asks the PLC to restore one message by id; GetNcAlarms reports which messages have
        /// restoration enabled.
        /// </summary>
        public CmsError RestoreAlarm(uint id)
        {
            return numericalControl.PLC_WRestoreMessage(id);
        }

        /// <summary>
        /// Asks the PLC to refresh every message in one call.
        /// </summary>
        public CmsError RefreshAllAlarms()
        {
            return numericalControl.PLC_WRefreshAllMessages();
        } 
        #endregion AlarmsWrite       

        /// <summary>
        /// Writes the process selection that the selected-process reads in this class then report.
        /// </summary>
        public CmsError PutSelectProcess(ushort procNumber)
        {
            return numericalControl.PROC_WSelectProcess(procNumber);
        }

        /// <summary>
        /// Writes the axis selection that GetProcessesData reads back as SelectedAxis.
        /// </summary>
        public CmsError PutSelectAxis(byte axisId)
        {
            return numericalControl.AXES_WSelectAxis(axisId);
        }

        /// <summary>
        /// Only the exact, case-sensitive text "plus" raises the override. Any other action,
        /// including "Plus" or null, lowers it.
        /// </summary>
        public CmsError PutOverride(uint id, string action)
        {
            var sign = HEAD_OVERRIDE_SIGN.Minus;
            if (action == "plus")
                sign = HEAD_OVERRIDE_SIGN.Plus;
            return numericalControl.PLC_WHeadOverride(id, sign);
        }

        /// <summary>
        /// Always writes true for the given power-on item id.
        /// </summary>
        public CmsError PutPowerOnData(uint id)
        {
            return numericalControl.PLC_WPowerOnData(id, true);
        }

        public CmsError SetActiveLanguage(CultureInfo language)
        {
            return CmsError.CreateNoError();
        }

        /// <summary>
        /// The short is cast straight to Nc.SCREEN_PAGE without a range check, so callers must pass
        /// a defined page value.
        /// </summary>
        public CmsError SetActiveScreen(short screen)
        {
            return numericalControl.NC_SetScreenVisible((Nc.SCREEN_PAGE)screen);
        }

        /// <summary>
        /// Sends the operator's answer to an M155 request for one process.
        /// </summary>
        public CmsError WriteM155Data(int process, double responseValue)
        {
            return numericalControl.PLC_WOperatorInputResponse(process, responseValue);
        }

        /// <summary>
        /// Sends the operator's answer to an M156 request for one process.
        /// </summary>
        public CmsError WriteM156Data(int process, double responseValue)
        {
            return numericalControl.PLC_WM156Response(process, responseValue);
        }

        /// <summary>
        /// Writes one SCADA value; memIndex and memType must use the same address and type forms
        /// that the reads use.
        /// </summary>
        public CmsError WriteScada(string memIndex, SCADA_MEM_TYPE memType, object value)
        {
            return numericalControl.PLC_WScadaValue(memIndex, memType, value);
        }

        /// <summary>
        /// Sends the timer answer for an M157 countdown of one process.
        /// </summary>
        public CmsError WriteM157Data(int process, ushort responseValue)
        {
            return numericalControl.PLC_WM157Timer(process, responseValue);
        }

        /// <summary>
        /// Returns the largest count among the five component lists of a layer, which both SCADA
        /// readers use as their loop bound. Example: 2 buttons, 5 labels, 0 images, 3 inputs and 1
        /// progress bar give 5.
        /// </summary>
        private int GetMaxCountBetweenLayerComponents(ScadaSchemaLayerModel layer)
        {
            int max = layer.Buttons.Count();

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
        /// Runs only when CandiesController says it is time. It compares the machine number from
        /// the NC with the ids held in the PLC license and in the PC license, and each side counts
        /// as valid only when its id matches and its data decode. ElaborateLincense then gives the
        /// maintenance date and whether to rewrite the license, and the PLC expired bit is read and
        /// rewritten when ElaborateExpiredBit asks for it.
        /// </summary>
        public CmsError ManageCandies()
        {
            if (!CandiesController.IsTimeToMangeCandies())
                return CmsError.CreateNoError();

            string machineId = "0";
            var result = numericalControl.NC_RMachineNumber(ServerConfig.NcConfig.MachineNumberHasLetters, ref machineId);
            if (result.IsError())
                return result;
            bool machineNumberHasLetters = false;
            int intMachineId = 0;

            // Turns the machine number text into an int and reports whether it contained letters;
            // both outputs feed the license decoding below.
            SupportFunctions.ConvertStringMachineNumberIntoNumber(machineId, ref machineNumberHasLetters, ref intMachineId);

            long machineLicense = 0;
            result = numericalControl.PLC_RCandy(ref machineLicense);
            if (result.IsError())
                return result;

            long plcDatetime = 0;
            int plcMachineId = 0;
            long plcHashValue = 0;
            var validPlcLicense = CandiesController.GetDataFromLincense(machineLicense, machineNumberHasLetters, ref plcDatetime, ref plcMachineId, ref plcHashValue);
            // The PLC side is valid only if its license decodes and its embedded machine id equals
            // the NC's.
            var isValidPlc = intMachineId == plcMachineId && validPlcLicense;

            long hashValue = 0;
            long tmpTime = 0;
            int pcMachineId = 0;
            var pcMachineInfoAreCorrect = CandiesController.GetPCLincense(machineNumberHasLetters, ref tmpTime, ref pcMachineId, ref hashValue);

            // The PC side passes the same two tests, with its own decoded id.
            bool isValidPc = (intMachineId == pcMachineId) && pcMachineInfoAreCorrect;

            DateTime maintenanceDateTime;
            bool writePLC;
            CandiesController.ElaborateLincense(isValidPc, isValidPlc, hashValue, plcHashValue, tmpTime, plcDatetime,
                out maintenanceDateTime, out writePLC);

            // WriteCandy returns nothing, so a failed PLC write here does not stop the method.
            if (writePLC)
                WriteCandy(maintenanceDateTime, intMachineId);

            bool expiredCandy = false;
            result = numericalControl.PLC_RExpiredCandy(ref expiredCandy);
            if (result.IsError())
                return result;

            var expiredCandyBit = false;
            // The expired bit is written only when ElaborateExpiredBit returns true, using the
            // value it gives in expiredCandyBit.
            if (CandiesController.ElaborateExpiredBit(maintenanceDateTime, expiredCandy, out expiredCandyBit))
            {
                result = numericalControl.PLC_WExpiredCandy(expiredCandyBit);
                if (result.IsError())
                    return result;
            }

            // Reaching this line means every checked read and write above succeeded.
            return CmsError.CreateNoError();
        }


        /// <summary>
        /// Stores the date in the PC license and writes the numeric license, built from the machine
        /// number and the day count, to the PLC. Int64.Parse throws if the built text is not a
        /// valid long, and the result of the PLC write is discarded.
        /// </summary>
        public void WriteCandy(DateTime value, int machNumber)
        {
            long machineLicense;
            long ticks = 0;
            // Whole days since DateTime.MinValue, with the time of day dropped, so noon and
            // midnight of the same day give the same count.
            machineLicense = value.Ticks / TimeSpan.TicksPerDay;
            CandiesController.SetPCLincense(machNumber, machineLicense);

            ticks = Int64.Parse(CandiesController.SetLincenseFromData(machNumber, machineLicense));

            numericalControl.PLC_WCandy(ticks);
        }

        /// <summary>
        /// Bool wrapper that returns true when the read succeeded. On a failure hour stays 0 and
        /// the CmsError details are lost.
        /// </summary>
        public bool ReadHeadWTime(int Head, out uint hour)
        {
            hour = 0;

            CmsError res = numericalControl.PLC_RWorkedTimeHead(Head, ref hour);
            if (res.IsError())
                return false;

            return true;
        }

        /// <summary>
        /// Resets the worked time of one head and reports only success or failure.
        /// </summary>
        public bool ResetHeadWTime(int Head)
        {
            CmsError res = numericalControl.PLC_WResetWorkedTimeHead(Head);
            if (res.IsError())
                return false;

            return true;
        }

        /// <summary>
        /// Same pattern as ReadHeadWTime for the whole machine: hour stays 0 on failure.
        /// </summary>
        public bool ReadMachineWTime(out uint hour)
        {
            hour = 0;

            CmsError res = numericalControl.PLC_RWorkedTimeMachine(ref hour);
            if (res.IsError())
                return false;

            return true;
        }

        /// <summary>
        /// Passes hour to the driver's machine time reset and reports only success or failure.
        /// </summary>
        public bool ResetMachineWTime(uint hour)
        {
            CmsError res = numericalControl.PLC_WResetWorkedTimeMachine(hour);
            if (res.IsError())
                return false;

            return true;
        }

        /// <summary>
        /// Resets the given maintenance counter on the PLC and returns true only when no error is
        /// reported.
        /// </summary>
        public bool ResetMaintenanceCounter(uint counter)
        {
            CmsError res = numericalControl.PLC_WResetMachineCounters(counter);
            if (res.IsError())
                return false;

            return true;
        }

        /// <summary>
        /// clientId stays 0 unless the driver sets it.
        /// </summary>
        public CmsError GetActiveClient(out int clientId)
        {
            clientId = 0;
            return numericalControl.PLC_RActiveClient(ref clientId);
        }
    }

}
