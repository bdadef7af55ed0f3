// Stand-in for the numerical control's vendor library (a device): plain in-memory code written from its callers.
using CMS_CORE_Library.Models;
using CMS_CORE_Library.Models.DataStructures;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CMS_CORE_Library
{
    // The control. Its memory is the public members below: the device starts empty, the example and the
    // tests set them, and every method reads them into the caller's objects (as copies) or changes them.
    public abstract class Nc
    {
        public enum SCREEN_PAGE { HOME, PROGRAMS, TOOLS, ALARMS, SCADA, MAINTENANCE }

        // The control's folder for uploaded programs.
        private const string UPLOAD_FOLDER = "/upload";

        // Identity, settings and clock
        public string SerialNumber = "", SoftwareVersion = "", ModelName = "", MachineNumber = "", UnitOfMeasure = "";
        public CultureInfo Language;
        public DateTime CurrentDateTime;
        public SCREEN_PAGE ScreenPage;
        public int ActiveClient;
        public bool Watchdog;

        // Processes, numbered by ProcessDataModel.Id (1..N); SelectedProcess 0 means none
        public List<ProcessDataModel> Processes = new List<ProcessDataModel>();
        public ushort SelectedProcess;
        public Dictionary<ushort, SelectedProcessData> ProcessDetails = new Dictionary<ushort, SelectedProcessData>();
        public Dictionary<ushort, List<AxisModel>> Axes = new Dictionary<ushort, List<AxisModel>>();
        // Axis positions by process, one value per axis in axis order
        public Dictionary<ushort, List<double>> InterpPositions = new Dictionary<ushort, List<double>>();
        public Dictionary<ushort, List<double>> MachinePositions = new Dictionary<ushort, List<double>>();
        public Dictionary<ushort, List<double>> ProgrPositions = new Dictionary<ushort, List<double>>();
        public Dictionary<ushort, List<double>> DistancesToGo = new Dictionary<ushort, List<double>>();
        public byte SelectedAxis;
        public List<AlarmModel> NcAlarms = new List<AlarmModel>();
        public Dictionary<ushort, List<AlarmModel>> ProcessAlarms = new Dictionary<ushort, List<AlarmModel>>();

        // PLC
        public List<PlcAlarmModel> PlcMessages = new List<PlcAlarmModel>();
        public PreAndPostPowerOnModel PowerOnData = new PreAndPostPowerOnModel();
        public List<bool> AxesReset = new List<bool>();
        public List<FunctionalityModel> FunctionAccess = new List<FunctionalityModel>();
        public List<CounterModel> Counters = new List<CounterModel>();
        public List<SoftKeysModel> UserSoftKeys = new List<SoftKeysModel>();
        public List<SoftKeysModel> NcSoftKeys = new List<SoftKeysModel>();
        public Dictionary<uint, int> HeadOverrides = new Dictionary<uint, int>();
        public List<M155InputIsNeededModel> M155Data = new List<M155InputIsNeededModel>();
        public List<M156InputIsNeededModel> M156Data = new List<M156InputIsNeededModel>();
        public List<M157DataModel> M157Data = new List<M157DataModel>();
        public List<M154DataModel> M154Data = new List<M154DataModel>();
        public bool MtcStatus;
        public Dictionary<string, object> ScadaMemory = new Dictionary<string, object>();
        public long Candy;
        public bool ExpiredCandy;
        public Dictionary<int, uint> HeadWorkedTimes = new Dictionary<int, uint>();
        public uint MachineWorkedTime;
        public DataStructures.AssistedToolingModel AssistedTooling = new DataStructures.AssistedToolingModel();
        public DataStructures.MovementBetweenMagazinesModel ToolMovement = new DataStructures.MovementBetweenMagazinesModel();
        public DataStructures.MOVEMENT_RESPONSE? MovementResponse;

        // Files, active programs and queues by process
        public List<InfoFile> Files = new List<InfoFile>();
        public List<string> UploadedFiles = new List<string>();
        public Dictionary<ushort, ActiveProgramDataModel> ActivePrograms = new Dictionary<ushort, ActiveProgramDataModel>();
        public PROGRAM_TYPE_ENUM ProgramType;
        public Dictionary<ushort, QueueStatusModel> Queues = new Dictionary<ushort, QueueStatusModel>();

        // Tool table kept by the database (FANUC style)
        public Dictionary<short, OffsetModel> Offsets = new Dictionary<short, OffsetModel>();
        public List<NcToolModel> NcTools = new List<NcToolModel>();
        public List<NcShankModel> NcShanks = new List<NcShankModel>();
        public List<NcFamilyModel> NcFamilies = new List<NcFamilyModel>();
        public List<NcMagazinePositionModel> NcMagazinePositions = new List<NcMagazinePositionModel>();
        public bool EditingData;
        public List<NcMagazineConfigModel> MagazineConfig = new List<NcMagazineConfigModel>();
        public ToolManagerOptionsModel ToolManagerOptions;
        public List<int> MagazineBlocks = new List<int>();
        public Dictionary<int, byte> UpdatedToolStatus = new Dictionary<int, byte>();
        public Dictionary<int, uint> UpdatedToolLife = new Dictionary<int, uint>();
        public Dictionary<int, bool> MagazineStatus = new Dictionary<int, bool>();
        public byte AdaptivePathStep;

        // Tool table kept by the control (SIEMENS/OSAI style)
        public ToolTableConfiguration ToolTableConfig;
        public List<SiemensToolModel> SiemensTools = new List<SiemensToolModel>();
        public List<ShankModel> SiemensShanks = new List<ShankModel>();
        public List<FamilyModel> SiemensFamilies = new List<FamilyModel>();
        public List<PositionModel> SiemensPositions = new List<PositionModel>();
        public Dictionary<int, List<MountedToolModel>> MountedTools = new Dictionary<int, List<MountedToolModel>>();
        public MagazineActionModel MagazineAction = new MagazineActionModel();
        public SiemensToolModel BallufTablet;

        private bool connected;
        private List<NcToolModel> backupTools;
        private List<NcShankModel> backupShanks;
        private List<NcFamilyModel> backupFamilies;
        private List<NcMagazinePositionModel> backupPositions;

        #region Helpers

        private bool Off(out CmsError err)
        {
            err = connected ? null : DataStructures.NOT_CONNECTED_ERROR;
            return !connected;
        }

        private static CmsError Ok => DataStructures.NO_ERROR;
        private static CmsError NotFound => DataStructures.NOT_FOUND_ERROR;
        private static CmsError BadArgs => DataStructures.INCORRECT_PARAMETERS_ERROR;

        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static T Copy<T>(T item) where T : class => item == null ? null : (T)memberwiseClone.Invoke(item, null);

        private static List<T> CopyAll<T>(List<T> items) where T : class => items.Select(x => Copy(x)).ToList();

        private static SiemensToolModel CopyTool(SiemensToolModel tool)
        {
            SiemensToolModel copy = Copy(tool);
            copy.Edges = tool.Edges?.Select(x => Copy(x)).ToList();
            return copy;
        }

        private static ShankModel CopyShank(ShankModel shank)
        {
            ShankModel copy = Copy(shank);
            copy.Tools = shank.Tools == null ? null : new Dictionary<int, int>(shank.Tools);
            return copy;
        }

        // The smallest id from 1 up that is not in use.
        private static int NextId(IEnumerable<int> ids)
        {
            int id = 1;
            while (ids.Contains(id))
                id++;
            return id;
        }

        private ProcessDataModel FindProcess(ushort process) => Processes.Find(x => x.Id == process);

        private IEnumerable<MountedToolModel> Mounted => MountedTools.Values.SelectMany(x => x);

        private static bool TryConvert(object value, SCADA_MEM_TYPE type, out object result)
        {
            result = null;
            try
            {
                if (type == SCADA_MEM_TYPE.Bool)
                    result = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                else if (type == SCADA_MEM_TYPE.Uint16)
                    result = Convert.ToUInt16(value, CultureInfo.InvariantCulture);
                else if (type == SCADA_MEM_TYPE.Floating)
                    result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return result != null;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }

        private CmsError ReadPositions(Dictionary<ushort, List<double>> memory, ushort process, ref List<double> positions)
        {
            if (Off(out CmsError err)) return err;
            if (!memory.TryGetValue(process, out List<double> held)) return NotFound;
            positions = new List<double>(held);
            return Ok;
        }

        private CmsError PressKey(List<SoftKeysModel> keys, uint id)
        {
            if (Off(out CmsError err)) return err;
            SoftKeysModel key = keys.Find(x => x.Id == id);
            if (key == null) return NotFound;
            key.Active = !key.Active;
            return Ok;
        }

        // Copies a local file into the control's file list at ncPath.
        private InfoFile Upload(string localFile, string ncPath)
        {
            Files.RemoveAll(x => x.AbsolutePath == ncPath);
            var file = new InfoFile
            {
                Name = ncPath.Substring(ncPath.LastIndexOf('/') + 1),
                AbsolutePath = ncPath,
                CreationDate = DateTime.Now,
                LastModDate = DateTime.Now,
                Content = File.ReadAllLines(localFile).ToList()
            };
            Files.Add(file);
            if (!UploadedFiles.Contains(ncPath))
                UploadedFiles.Add(ncPath);
            return file;
        }

        // Makes a file of the control the active program of a process; a queue waiting for it stops waiting.
        private void Activate(ushort process, InfoFile file, PROGRAM_TYPE_ENUM type)
        {
            ActivePrograms[process] = new ActiveProgramDataModel { Path = file.AbsolutePath, IsoLines = file.Content?.ToList() ?? new List<string>() };
            ProgramType = type;
            FindProcess(process).PartProgramName = file.Name;
            if (Queues.TryGetValue(process, out QueueStatusModel queue))
                queue.LoadNextProgram = false;
        }

        private CmsError SetSelectedQueue(QUEUE_STATUS status)
        {
            if (Off(out CmsError err)) return err;
            if (FindProcess(SelectedProcess) == null) return NotFound;
            if (!Queues.TryGetValue(SelectedProcess, out QueueStatusModel queue))
                Queues[SelectedProcess] = queue = new QueueStatusModel { ProcessId = SelectedProcess };
            queue.Status = status;
            return Ok;
        }

        private CmsError StartMagazineAction(int magazineId, int positionId, int toolId)
        {
            MagazineAction = new MagazineActionModel { MagazineId = magazineId, PositionId = positionId, ToolId = toolId, InProgress = true };
            return Ok;
        }

        #endregion

        #region NC

        public bool NC_IsConnected() => connected;

        public CmsError NC_Connect()
        {
            connected = true;
            return Ok;
        }

        public CmsError NC_Disconnect()
        {
            connected = false;
            return Ok;
        }

        public CmsError NC_RProcessesNum(ref ushort count)
        {
            if (Off(out CmsError err)) return err;
            count = (ushort)Processes.Count;
            return Ok;
        }

        public CmsError NC_RDateTime(ref DateTime value)
        {
            if (Off(out CmsError err)) return err;
            value = CurrentDateTime;
            return Ok;
        }

        public CmsError NC_RLanguage(ref CultureInfo language)
        {
            if (Off(out CmsError err)) return err;
            if (Language == null) return NotFound;
            language = Language;
            return Ok;
        }

        public CmsError NC_RSerialNumber(ref string value)
        {
            if (Off(out CmsError err)) return err;
            value = SerialNumber;
            return Ok;
        }

        public CmsError NC_RSoftwareVersion(ref string value)
        {
            if (Off(out CmsError err)) return err;
            value = SoftwareVersion;
            return Ok;
        }

        public CmsError NC_RModelName(ref string value)
        {
            if (Off(out CmsError err)) return err;
            value = ModelName;
            return Ok;
        }

        // Without letters the number is read as digits only.
        public CmsError NC_RMachineNumber(bool hasLetters, ref string machineNumber)
        {
            if (Off(out CmsError err)) return err;
            machineNumber = hasLetters ? MachineNumber : new string(MachineNumber.Where(char.IsDigit).ToArray());
            return Ok;
        }

        public CmsError NC_RUnitOfMeasure(ref string unit)
        {
            if (Off(out CmsError err)) return err;
            unit = UnitOfMeasure;
            return Ok;
        }

        public CmsError NC_RActiveAlarms(ref List<AlarmModel> alarms)
        {
            if (Off(out CmsError err)) return err;
            alarms = CopyAll(NcAlarms);
            return Ok;
        }

        public CmsError NC_SetScreenVisible(SCREEN_PAGE page)
        {
            if (Off(out CmsError err)) return err;
            if (!Enum.IsDefined(typeof(SCREEN_PAGE), page)) return BadArgs;
            ScreenPage = page;
            return Ok;
        }

        #endregion

        #region PROC

        public CmsError PROC_RSelectedProcess(ref ushort process)
        {
            if (Off(out CmsError err)) return err;
            process = SelectedProcess;
            return Ok;
        }

        // The list is replaced by the process's alarms.
        public CmsError PROC_RActiveAlarms(ushort process, ref List<AlarmModel> alarms)
        {
            if (Off(out CmsError err)) return err;
            alarms = new List<AlarmModel>();
            if (FindProcess(process) == null) return NotFound;
            if (ProcessAlarms.TryGetValue(process, out List<AlarmModel> held))
                alarms = held.Select(x => { AlarmModel alarm = Copy(x); alarm.Process = process; return alarm; }).ToList();
            return Ok;
        }

        public CmsError PROC_RStatusAndData(ushort process, ref ProcessDataModel data)
        {
            if (Off(out CmsError err)) return err;
            ProcessDataModel held = FindProcess(process);
            if (held == null) return NotFound;
            data = Copy(held);
            data.IsSelected = held.IsSelected || held.Id == SelectedProcess;
            data.IsInAlarm = held.IsInAlarm || (ProcessAlarms.TryGetValue(process, out List<AlarmModel> alarms) && alarms.Count > 0);
            return Ok;
        }

        public CmsError PROC_RStatus(ushort process, ref PROC_STATUS status)
        {
            if (Off(out CmsError err)) return err;
            ProcessDataModel held = FindProcess(process);
            if (held == null) return NotFound;
            status = held.Status;
            return Ok;
        }

        // Process 0 (none selected) has no data: it answers an empty model.
        public CmsError PROC_RSelectedProcessData(ushort process, ref SelectedProcessData data)
        {
            if (Off(out CmsError err)) return err;
            if (process != 0 && FindProcess(process) == null) return NotFound;
            if (!ProcessDetails.TryGetValue(process, out SelectedProcessData held))
                held = new SelectedProcessData();
            data = Copy(held);
            data.OffsetData = held.OffsetData?.ToList();
            return Ok;
        }

        public CmsError PROC_RSelectedPPName(ushort process, ref string absolutePath)
        {
            if (Off(out CmsError err)) return err;
            if (FindProcess(process) == null || !ActivePrograms.TryGetValue(process, out ActiveProgramDataModel active)) return NotFound;
            absolutePath = active.Path;
            return Ok;
        }

        // 0 deselects; a new process has no axis selected.
        public CmsError PROC_WSelectProcess(ushort process)
        {
            if (Off(out CmsError err)) return err;
            if (process != 0 && FindProcess(process) == null) return NotFound;
            if (process != SelectedProcess)
                SelectedAxis = 0;
            SelectedProcess = process;
            return Ok;
        }

        #endregion

        #region AXES

        public CmsError AXES_RInterpPosition(ushort process, ref List<double> positions) => ReadPositions(InterpPositions, process, ref positions);

        public CmsError AXES_RMachinePosition(ushort process, ref List<double> positions) => ReadPositions(MachinePositions, process, ref positions);

        public CmsError AXES_RProgrPosition(ushort process, ref List<double> positions) => ReadPositions(ProgrPositions, process, ref positions);

        public CmsError AXES_RDistanceToGo(ushort process, ref List<double> positions) => ReadPositions(DistancesToGo, process, ref positions);

        public CmsError AXES_RAxesNames(ushort process, ref List<AxisModel> axes)
        {
            if (Off(out CmsError err)) return err;
            if (!Axes.TryGetValue(process, out List<AxisModel> held)) return NotFound;
            axes = CopyAll(held);
            return Ok;
        }

        public CmsError AXES_RSelectedAxis(ref byte axis)
        {
            if (Off(out CmsError err)) return err;
            axis = SelectedAxis;
            return Ok;
        }

        // An axis of the selected process, which must be selectable; 0 deselects.
        public CmsError AXES_WSelectAxis(byte axisId)
        {
            if (Off(out CmsError err)) return err;
            if (axisId != 0)
            {
                AxisModel axis = Axes.TryGetValue(SelectedProcess, out List<AxisModel> held) ? held.Find(x => x.Id == axisId) : null;
                if (axis == null) return NotFound;
                if (!axis.IsSelectable) return BadArgs;
            }
            SelectedAxis = axisId;
            return Ok;
        }

        #endregion

        #region PLC

        // The PLC's watchdog bit is read and written back inverted.
        public CmsError PLC_RWManageWatchdog()
        {
            if (Off(out CmsError err)) return err;
            Watchdog = !Watchdog;
            return Ok;
        }

        public CmsError PLC_RActiveMessages(ref List<PlcAlarmModel> messages)
        {
            if (Off(out CmsError err)) return err;
            messages = CopyAll(PlcMessages);
            return Ok;
        }

        public CmsError PLC_RPowerOnData(ref PreAndPostPowerOnModel data)
        {
            if (Off(out CmsError err)) return err;
            data = new PreAndPostPowerOnModel
            {
                PrePowerOn = new PrePowerOnModel { Items = new Dictionary<uint, bool>(PowerOnData.PrePowerOn.Items) },
                PostPowerOn = new PostPowerOnModel { Items = new Dictionary<uint, bool>(PowerOnData.PostPowerOn.Items) }
            };
            return Ok;
        }

        public CmsError PLC_RAxesResetData(ref List<bool> axesReset)
        {
            if (Off(out CmsError err)) return err;
            axesReset = new List<bool>(AxesReset);
            return Ok;
        }

        public CmsError PLC_RFunctionAccess(ref List<FunctionalityModel> functions)
        {
            if (Off(out CmsError err)) return err;
            functions = CopyAll(FunctionAccess);
            return Ok;
        }

        public CmsError PLC_RMachineCounters(ref List<CounterModel> counters)
        {
            if (Off(out CmsError err)) return err;
            counters = CopyAll(Counters);
            return Ok;
        }

        public CmsError PLC_RUserSoftKeys(ref List<SoftKeysModel> keys)
        {
            if (Off(out CmsError err)) return err;
            keys = CopyAll(UserSoftKeys);
            return Ok;
        }

        public CmsError PLC_RNcSoftKeys(ref List<SoftKeysModel> keys)
        {
            if (Off(out CmsError err)) return err;
            keys = CopyAll(NcSoftKeys);
            return Ok;
        }

        public CmsError PLC_ROperatorInputIsNeeded(ref List<M155InputIsNeededModel> data)
        {
            if (Off(out CmsError err)) return err;
            data = M155Data.Select(x =>
            {
                M155InputIsNeededModel copy = Copy(x);
                copy.Buttons = x.Buttons == null ? null : new Dictionary<int, string>(x.Buttons);
                return copy;
            }).ToList();
            return Ok;
        }

        public CmsError PLC_RM156Data(ref List<M156InputIsNeededModel> data)
        {
            if (Off(out CmsError err)) return err;
            data = CopyAll(M156Data);
            return Ok;
        }

        public CmsError PLC_RM157Data(ref List<M157DataModel> data)
        {
            if (Off(out CmsError err)) return err;
            data = CopyAll(M157Data);
            return Ok;
        }

        public CmsError PLC_RM154Data(ref List<M154DataModel> data, ref bool mtcStatus)
        {
            if (Off(out CmsError err)) return err;
            data = CopyAll(M154Data);
            mtcStatus = MtcStatus;
            return Ok;
        }

        // The acknowledged messages of the process leave the list.
        public CmsError PLC_W154ManageAck(int processId)
        {
            if (Off(out CmsError err)) return err;
            if (M154Data.RemoveAll(x => x.Process == processId) == 0) return NotFound;
            return Ok;
        }

        public CmsError PLC_RScadaValue(string address, SCADA_MEM_TYPE memType, ref object value)
        {
            if (Off(out CmsError err)) return err;
            if (address == null) return BadArgs;
            if (!ScadaMemory.TryGetValue(address, out object held)) return NotFound;
            if (!TryConvert(held, memType, out object read)) return BadArgs;
            value = read;
            return Ok;
        }

        // Fills Value of each object in place, in order; a Floating value is rounded to the object's Round digits.
        public CmsError PLC_RScadaSiemens(ref List<ScadaObjectModel> objects)
        {
            if (Off(out CmsError err)) return err;
            foreach (ScadaObjectModel item in objects)
            {
                if (item.Address == null) return BadArgs;
                if (!ScadaMemory.TryGetValue(item.Address, out object held)) return NotFound;
                if (!TryConvert(held, item.MemType, out object read)) return BadArgs;
                item.Value = item.MemType == SCADA_MEM_TYPE.Floating ? Math.Round((double)read, item.Round) : read;
            }
            return Ok;
        }

        // A soft key press toggles it.
        public CmsError PLC_WNcSoftKey(uint id) => PressKey(NcSoftKeys, id);

        public CmsError PLC_WUserSoftKey(uint id) => PressKey(UserSoftKeys, id);

        // A refreshed message is cleared.
        public CmsError PLC_WRefreshMessage(uint id)
        {
            if (Off(out CmsError err)) return err;
            if (PlcMessages.RemoveAll(x => x.Id == id) == 0) return NotFound;
            return Ok;
        }

        public CmsError PLC_WRestoreMessage(uint id)
        {
            if (Off(out CmsError err)) return err;
            PlcAlarmModel message = PlcMessages.Find(x => x.Id == id);
            if (message == null) return NotFound;
            message.RestorationIsActive = true;
            return Ok;
        }

        public CmsError PLC_WRefreshAllMessages()
        {
            if (Off(out CmsError err)) return err;
            PlcMessages.Clear();
            return Ok;
        }

        // One step (1 %) up or down, never below 0.
        public CmsError PLC_WHeadOverride(uint id, HEAD_OVERRIDE_SIGN sign)
        {
            if (Off(out CmsError err)) return err;
            if (!HeadOverrides.TryGetValue(id, out int value)) return NotFound;
            HeadOverrides[id] = Math.Max(0, value + (sign == HEAD_OVERRIDE_SIGN.Plus ? 1 : -1));
            return Ok;
        }

        public CmsError PLC_WPowerOnData(uint id, bool value)
        {
            if (Off(out CmsError err)) return err;
            if (PowerOnData.PrePowerOn.Items.ContainsKey(id))
                PowerOnData.PrePowerOn.Items[id] = value;
            else if (PowerOnData.PostPowerOn.Items.ContainsKey(id))
                PowerOnData.PostPowerOn.Items[id] = value;
            else
                return NotFound;
            return Ok;
        }

        // Answers the process's pending M155 input; a buttons input takes one of its button keys.
        public CmsError PLC_WOperatorInputResponse(int process, double value)
        {
            if (Off(out CmsError err)) return err;
            M155InputIsNeededModel input = M155Data.Find(x => x.Process == process && x.IsNeeded);
            if (input == null) return NotFound;
            if (input.Type == M155_INPUT_TYPE.BUTTONS && (input.Buttons == null || !input.Buttons.ContainsKey((int)value))) return BadArgs;
            input.Value = value;
            input.IsNeeded = false;
            return Ok;
        }

        public CmsError PLC_WM156Response(int process, double value)
        {
            if (Off(out CmsError err)) return err;
            M156InputIsNeededModel input = M156Data.Find(x => x.Process == process);
            if (input == null) return NotFound;
            input.Value = value;
            return Ok;
        }

        public CmsError PLC_WScadaValue(string memIndex, SCADA_MEM_TYPE memType, object value)
        {
            if (Off(out CmsError err)) return err;
            if (string.IsNullOrEmpty(memIndex) || !TryConvert(value, memType, out object written)) return BadArgs;
            ScadaMemory[memIndex] = written;
            return Ok;
        }

        public CmsError PLC_WM157Timer(int process, ushort value)
        {
            if (Off(out CmsError err)) return err;
            M157DataModel data = M157Data.Find(x => x.Process == process);
            if (data == null) return NotFound;
            data.Timer = value;
            data.TimerInputNeeded = false;
            return Ok;
        }

        public CmsError PLC_RCandy(ref long license)
        {
            if (Off(out CmsError err)) return err;
            license = Candy;
            return Ok;
        }

        public CmsError PLC_RExpiredCandy(ref bool expired)
        {
            if (Off(out CmsError err)) return err;
            expired = ExpiredCandy;
            return Ok;
        }

        public CmsError PLC_WExpiredCandy(bool expired)
        {
            if (Off(out CmsError err)) return err;
            ExpiredCandy = expired;
            return Ok;
        }

        public CmsError PLC_WCandy(long value)
        {
            if (Off(out CmsError err)) return err;
            Candy = value;
            return Ok;
        }

        public CmsError PLC_RWorkedTimeHead(int head, ref uint hours)
        {
            if (Off(out CmsError err)) return err;
            if (!HeadWorkedTimes.TryGetValue(head, out uint held)) return NotFound;
            hours = held;
            return Ok;
        }

        public CmsError PLC_WResetWorkedTimeHead(int head)
        {
            if (Off(out CmsError err)) return err;
            if (!HeadWorkedTimes.ContainsKey(head)) return NotFound;
            HeadWorkedTimes[head] = 0;
            return Ok;
        }

        public CmsError PLC_RWorkedTimeMachine(ref uint hours)
        {
            if (Off(out CmsError err)) return err;
            hours = MachineWorkedTime;
            return Ok;
        }

        // The machine's worked time restarts from the given hours (0 zeroes it).
        public CmsError PLC_WResetWorkedTimeMachine(uint hours)
        {
            if (Off(out CmsError err)) return err;
            MachineWorkedTime = hours;
            return Ok;
        }

        public CmsError PLC_WResetMachineCounters(uint counter)
        {
            if (Off(out CmsError err)) return err;
            CounterModel held = Counters.Find(x => x.Id == counter);
            if (held == null) return NotFound;
            held.Value = 0;
            return Ok;
        }

        public CmsError PLC_RActiveClient(ref int clientId)
        {
            if (Off(out CmsError err)) return err;
            clientId = ActiveClient;
            return Ok;
        }

        // The PLC's movement request ends with the response given.
        public CmsError PLC_WTerminateMovementProcedure(DataStructures.MOVEMENT_RESPONSE response)
        {
            if (Off(out CmsError err)) return err;
            if (!Enum.IsDefined(typeof(DataStructures.MOVEMENT_RESPONSE), response)) return BadArgs;
            MovementResponse = response;
            ToolMovement = new DataStructures.MovementBetweenMagazinesModel();
            return Ok;
        }

        public CmsError PLC_WAssistedToolingCmd(ushort toolId, ushort familyId, ushort shankId, ushort magazineId, ushort positionId, DataStructures.ASSISTED_TOOLING_ACTION action)
        {
            if (Off(out CmsError err)) return err;
            NcMagazineConfigModel magazine = MagazineConfig.Find(x => x.Id == magazineId);
            if (magazine == null || positionId < 1 || positionId > magazine.MaxPositions) return NotFound;
            if (!Enum.IsDefined(typeof(DataStructures.ASSISTED_TOOLING_ACTION), action)) return BadArgs;
            AssistedTooling = new DataStructures.AssistedToolingModel
            {
                ToolId = toolId,
                FamilyId = familyId,
                ShankId = shankId,
                MagazineId = magazineId,
                PositionId = positionId,
                Action = action
            };
            return Ok;
        }

        public CmsError PLC_RAssistedToolingData(ref DataStructures.AssistedToolingModel data)
        {
            if (Off(out CmsError err)) return err;
            data = Copy(AssistedTooling);
            return Ok;
        }

        public CmsError PLC_RToolMovement(ref DataStructures.MovementBetweenMagazinesModel data)
        {
            if (Off(out CmsError err)) return err;
            data = Copy(ToolMovement);
            return Ok;
        }

        public CmsError PLC_WTerminateAssistedToolingProcedure()
        {
            if (Off(out CmsError err)) return err;
            AssistedTooling = new DataStructures.AssistedToolingModel();
            return Ok;
        }

        #endregion

        #region FILES

        // Process 0 (none selected) has no queue: it answers a ready one.
        public CmsError FILES_RQueueDataByProcess(ref QueueStatusModel queue, ushort process)
        {
            if (Off(out CmsError err)) return err;
            if (process != 0 && FindProcess(process) == null) return NotFound;
            queue = Queues.TryGetValue(process, out QueueStatusModel held) ? Copy(held) : new QueueStatusModel();
            queue.ProcessId = process;
            return Ok;
        }

        // The files and folders right under a folder of the control ('/'-separated paths).
        public CmsError FILES_RGetFileList(string path, ref List<PreviewFileModel> files)
        {
            if (Off(out CmsError err)) return err;
            if (path == null) return BadArgs;
            string folder = path.TrimEnd('/') + "/";
            var list = new List<PreviewFileModel>();
            foreach (InfoFile file in Files.Where(x => x.AbsolutePath != null && x.AbsolutePath.StartsWith(folder, StringComparison.Ordinal)))
            {
                string rest = file.AbsolutePath.Substring(folder.Length);
                int slash = rest.IndexOf('/');
                string name = slash < 0 ? rest : rest.Substring(0, slash);
                if (!list.Exists(x => x.Name == name))
                    list.Add(new PreviewFileModel { Name = name, AbsolutePath = folder + name });
            }
            if (list.Count == 0) return NotFound;
            files = list;
            return Ok;
        }

        public CmsError FILES_RGetFileInfo(string path, ref InfoFile info)
        {
            if (Off(out CmsError err)) return err;
            InfoFile held = Files.Find(x => x.AbsolutePath == path);
            if (held == null) return NotFound;
            info = Copy(held);
            info.Content = held.Content?.ToList();
            return Ok;
        }

        public CmsError FILES_RGetProgramType(ref PROGRAM_TYPE_ENUM type)
        {
            if (Off(out CmsError err)) return err;
            type = ProgramType;
            return Ok;
        }

        // A process with no active program answers an empty model.
        public CmsError FILES_RActiveProgramData(ushort process, ref ActiveProgramDataModel data)
        {
            if (Off(out CmsError err)) return err;
            if (FindProcess(process) == null) return NotFound;
            if (!ActivePrograms.TryGetValue(process, out ActiveProgramDataModel held))
                held = new ActiveProgramDataModel();
            data = Copy(held);
            data.IsoLines = held.IsoLines?.ToList();
            return Ok;
        }

        public CmsError FILES_WSetActiveProgram(ushort process, string path, ref ActiveProgramDataModel data)
        {
            if (Off(out CmsError err)) return err;
            InfoFile file = Files.Find(x => x.AbsolutePath == path);
            if (FindProcess(process) == null || file == null) return NotFound;
            Activate(process, file, PROGRAM_TYPE_ENUM.PART_PROGRAM);
            data = Copy(ActivePrograms[process]);
            data.IsoLines = data.IsoLines.ToList();
            return Ok;
        }

        public CmsError FILES_WDeactivateProgram(ushort process)
        {
            if (Off(out CmsError err)) return err;
            ProcessDataModel held = FindProcess(process);
            if (held == null || !ActivePrograms.Remove(process)) return NotFound;
            held.PartProgramName = "";
            return Ok;
        }

        // Copies the local file into the control's upload folder and answers its path there.
        public CmsError FILES_UploadPartProgram(string localPath, string fileName, ref string newFilePath)
        {
            if (Off(out CmsError err)) return err;
            if (localPath == null || string.IsNullOrEmpty(fileName)) return BadArgs;
            string localFile = Path.Combine(localPath, fileName);
            if (!File.Exists(localFile)) return NotFound;
            newFilePath = Upload(localFile, UPLOAD_FOLDER + "/" + fileName).AbsolutePath;
            return Ok;
        }

        // Activates folder + mainFile as a job on the process, with the lines of that local file; not found when it is missing.
        public CmsError FILES_WUploadJobFilesAndActivate(ushort process, string folder, string mainFile)
        {
            if (Off(out CmsError err)) return err;
            if (folder == null || string.IsNullOrEmpty(mainFile)) return BadArgs;
            string localFile = new[] { folder + mainFile, Path.Combine(folder, mainFile) }.FirstOrDefault(File.Exists);
            if (localFile == null || FindProcess(process) == null) return NotFound;
            Activate(process, new InfoFile { Name = mainFile, AbsolutePath = folder + mainFile,
                Content = File.ReadAllLines(localFile).ToList() }, PROGRAM_TYPE_ENUM.JOB);
            return Ok;
        }

        public CmsError FILES_RQueueData(ref List<QueueStatusModel> queues)
        {
            if (Off(out CmsError err)) return err;
            queues = Queues.OrderBy(x => x.Key).Select(x =>
            {
                QueueStatusModel queue = Copy(x.Value);
                queue.ProcessId = x.Key;
                return queue;
            }).ToList();
            return Ok;
        }

        // Uploads the local file as fileName and activates it on the first process whose queue asks for
        // its next program.
        public CmsError FILES_WLoadNextPartProgram(string path, string fileName)
        {
            if (Off(out CmsError err)) return err;
            if (path == null || string.IsNullOrEmpty(fileName)) return BadArgs;
            if (!File.Exists(path)) return NotFound;
            InfoFile file = Upload(path, UPLOAD_FOLDER + "/" + fileName);
            foreach (KeyValuePair<ushort, QueueStatusModel> queue in Queues.OrderBy(x => x.Key))
            {
                if (queue.Value.LoadNextProgram && FindProcess(queue.Key) != null)
                {
                    Activate(queue.Key, file, PROGRAM_TYPE_ENUM.PART_PROGRAM);
                    break;
                }
            }
            return Ok;
        }

        // The queue of the selected process.
        public CmsError FILES_WStartQueue() => SetSelectedQueue(QUEUE_STATUS.RUNNING);

        public CmsError FILES_WStopQueue() => SetSelectedQueue(QUEUE_STATUS.STOPPED);

        public CmsError FILES_WCleanUploadFolder()
        {
            if (Off(out CmsError err)) return err;
            Files.RemoveAll(x => UploadedFiles.Contains(x.AbsolutePath));
            UploadedFiles.Clear();
            return Ok;
        }

        #endregion

        #region TOOLS (FANUC style)

        // A new copy each time, so the caller's three slots do not share one object.
        public CmsError TOOLS_ROffset(short offsetId, ref OffsetModel offset)
        {
            if (Off(out CmsError err)) return err;
            if (!Offsets.TryGetValue(offsetId, out OffsetModel held)) return NotFound;
            offset = Copy(held);
            return Ok;
        }

        public CmsError TOOLS_WOffset(short offsetId, ref OffsetModel offset)
        {
            if (Off(out CmsError err)) return err;
            if (offset == null) return BadArgs;
            if (!Offsets.ContainsKey(offsetId)) return NotFound;
            OffsetModel written = Copy(offset);
            written.Id = offsetId;
            Offsets[offsetId] = written;
            offset = Copy(written);
            return Ok;
        }

        // Locks the table and keeps a backup of it.
        public CmsError TOOLS_WStartEditData()
        {
            if (Off(out CmsError err)) return err;
            backupTools = CopyAll(NcTools);
            backupShanks = CopyAll(NcShanks);
            backupFamilies = CopyAll(NcFamilies);
            backupPositions = CopyAll(NcMagazinePositions);
            EditingData = true;
            return Ok;
        }

        public CmsError TOOLS_WStopEditData()
        {
            if (Off(out CmsError err)) return err;
            EditingData = false;
            backupTools = null;
            backupShanks = null;
            backupFamilies = null;
            backupPositions = null;
            return Ok;
        }

        // Puts back the table kept by TOOLS_WStartEditData and ends the edit.
        public CmsError TOOLS_WRestoreBackup()
        {
            if (Off(out CmsError err)) return err;
            if (backupTools == null) return NotFound;
            NcTools = backupTools;
            NcShanks = backupShanks;
            NcFamilies = backupFamilies;
            NcMagazinePositions = backupPositions;
            return TOOLS_WStopEditData();
        }

        public CmsError TOOLS_WUpdateTools(List<NcToolModel> tools)
        {
            if (Off(out CmsError err)) return err;
            NcTools = CopyAll(tools);
            return Ok;
        }

        public CmsError TOOLS_WUpdateShanks(List<NcShankModel> shanks)
        {
            if (Off(out CmsError err)) return err;
            NcShanks = CopyAll(shanks);
            return Ok;
        }

        public CmsError TOOLS_WUpdateFamilies(List<NcFamilyModel> families)
        {
            if (Off(out CmsError err)) return err;
            NcFamilies = CopyAll(families);
            return Ok;
        }

        public CmsError TOOLS_WUpdateMagazinePositions(List<NcMagazinePositionModel> positions)
        {
            if (Off(out CmsError err)) return err;
            NcMagazinePositions = CopyAll(positions);
            return Ok;
        }

        public CmsError TOOLS_RStoredData(ref List<NcToolModel> tools, ref List<NcFamilyModel> families, ref List<NcShankModel> shanks)
        {
            if (Off(out CmsError err)) return err;
            tools = CopyAll(NcTools);
            families = CopyAll(NcFamilies);
            shanks = CopyAll(NcShanks);
            return Ok;
        }

        public CmsError TOOLS_WOptions(ToolManagerOptionsModel options)
        {
            if (Off(out CmsError err)) return err;
            ToolManagerOptions = Copy(options);
            return Ok;
        }

        public CmsError TOOLS_RMagazineConfig(ref List<NcMagazineConfigModel> config)
        {
            if (Off(out CmsError err)) return err;
            config = CopyAll(MagazineConfig);
            return Ok;
        }

        // Locks a magazine for tooling.
        public CmsError TOOLS_WStartEditTooling(int magazineId)
        {
            if (Off(out CmsError err)) return err;
            if (!MagazineConfig.Exists(x => x.Id == magazineId)) return NotFound;
            if (!MagazineBlocks.Contains(magazineId))
                MagazineBlocks.Add(magazineId);
            return Ok;
        }

        public CmsError TOOLS_WStopEditTooling(int magazineId)
        {
            if (Off(out CmsError err)) return err;
            if (!MagazineConfig.Exists(x => x.Id == magazineId)) return NotFound;
            MagazineBlocks.Remove(magazineId);
            return Ok;
        }

        public CmsError TOOLS_RUpdatedToolsData(ref Dictionary<int, byte> status, ref Dictionary<int, uint> lives)
        {
            if (Off(out CmsError err)) return err;
            status = new Dictionary<int, byte>(UpdatedToolStatus);
            lives = new Dictionary<int, uint>(UpdatedToolLife);
            return Ok;
        }

        public CmsError TOOLS_RMagazineStatus(ref Dictionary<int, bool> status)
        {
            if (Off(out CmsError err)) return err;
            status = new Dictionary<int, bool>(MagazineStatus);
            return Ok;
        }

        public CmsError TOOLS_RAdatpivePathStep(ref byte step)
        {
            if (Off(out CmsError err)) return err;
            step = AdaptivePathStep;
            return Ok;
        }

        public CmsError TOOLS_WAdatpivePathStep(byte step)
        {
            if (Off(out CmsError err)) return err;
            AdaptivePathStep = step;
            return Ok;
        }

        public CmsError TOOLS_RMagazineBlock(ref List<int> ids)
        {
            if (Off(out CmsError err)) return err;
            ids = new List<int>(MagazineBlocks);
            return Ok;
        }

        public CmsError TOOLS_WFreeMagazines()
        {
            if (Off(out CmsError err)) return err;
            MagazineBlocks.Clear();
            return Ok;
        }

        #endregion

        #region TOOLS (SIEMENS/OSAI style)

        // Throws NcExceptions while the control holds no configuration.
        public CmsError TOOLS_RConfiguration(ref ToolTableConfiguration config)
        {
            if (Off(out CmsError err)) return err;
            if (ToolTableConfig == null) throw new NcExceptions(NotFound);
            ToolTableConfiguration held = ToolTableConfig;
            config = Copy(held);
            config.ToolsConfiguration = CopyAll(held.ToolsConfiguration);
            config.FamilyConfiguration = CopyAll(held.FamilyConfiguration);
            config.FamilyReadOnlyConfiguration = CopyAll(held.FamilyReadOnlyConfiguration);
            config.ShankConfiguration = CopyAll(held.ShankConfiguration);
            config.MagazinePosConfiguration = CopyAll(held.MagazinePosConfiguration);
            config.Magazines = CopyAll(held.Magazines);
            config.OffsetCustomFields = held.OffsetCustomFields.ToDictionary(x => x.Key, x => Copy(x.Value));
            return Ok;
        }

        public CmsError TOOLS_RToolsData(ref List<SiemensToolModel> tools)
        {
            if (Off(out CmsError err)) return err;
            tools = SiemensTools.Select(CopyTool).ToList();
            return Ok;
        }

        public CmsError TOOLS_RShanksData(ref List<ShankModel> shanks)
        {
            if (Off(out CmsError err)) return err;
            shanks = SiemensShanks.Select(CopyShank).ToList();
            return Ok;
        }

        public CmsError TOOLS_RFamilyData(ref List<FamilyModel> families)
        {
            if (Off(out CmsError err)) return err;
            families = CopyAll(SiemensFamilies);
            return Ok;
        }

        public CmsError TOOLS_RMagazinePositions(ref List<PositionModel> positions)
        {
            if (Off(out CmsError err)) return err;
            positions = CopyAll(SiemensPositions);
            return Ok;
        }

        public CmsError TOOLS_RMagazineAction(ref MagazineActionModel status)
        {
            if (Off(out CmsError err)) return err;
            status = Copy(MagazineAction);
            return Ok;
        }

        // The tool gets the next free id; it starts outside any shank.
        public CmsError TOOLS_WAddTool(ref SiemensToolModel tool)
        {
            if (Off(out CmsError err)) return err;
            if (tool == null) return BadArgs;
            string family = tool.FamilyName;
            if (family != null && !SiemensFamilies.Exists(x => x.Name == family)) return NotFound;
            tool.Id = NextId(SiemensTools.Select(x => x.Id));
            tool.ShankId = null;
            tool.Edges = tool.Edges ?? new List<EdgeModel>();
            SiemensTools.Add(CopyTool(tool));
            return Ok;
        }

        // Shank and edges stay as the control holds them (they change through their own calls).
        public CmsError TOOLS_WUpdateTool(ref SiemensToolModel tool)
        {
            if (Off(out CmsError err)) return err;
            if (tool == null) return BadArgs;
            int id = tool.Id;
            string family = tool.FamilyName;
            int index = SiemensTools.FindIndex(x => x.Id == id);
            if (index < 0 || (family != null && !SiemensFamilies.Exists(x => x.Name == family))) return NotFound;
            tool.ShankId = SiemensTools[index].ShankId;
            tool.Edges = SiemensTools[index].Edges?.Select(x => Copy(x)).ToList();
            SiemensTools[index] = CopyTool(tool);
            return Ok;
        }

        public CmsError TOOLS_WAddFamily(ref FamilyModel family)
        {
            if (Off(out CmsError err)) return err;
            if (family == null || string.IsNullOrEmpty(family.Name)) return BadArgs;
            string name = family.Name;
            if (SiemensFamilies.Exists(x => x.Name == name)) return BadArgs;
            family.Id = NextId(SiemensFamilies.Select(x => x.Id));
            SiemensFamilies.Add(Copy(family));
            return Ok;
        }

        // The shank gets the next free id and starts empty.
        public CmsError TOOLS_WAddShank(ref ShankModel shank)
        {
            if (Off(out CmsError err)) return err;
            if (shank == null || shank.Positions < 1) return BadArgs;
            shank.Id = NextId(SiemensShanks.Select(x => x.Id));
            shank.Tools = new Dictionary<int, int>();
            SiemensShanks.Add(CopyShank(shank));
            return Ok;
        }

        // The tools in the shank stay as the control holds them.
        public CmsError TOOLS_WUpdateShank(ref ShankModel shank)
        {
            if (Off(out CmsError err)) return err;
            if (shank == null || shank.Positions < 1) return BadArgs;
            int id = shank.Id;
            int index = SiemensShanks.FindIndex(x => x.Id == id);
            if (index < 0) return NotFound;
            shank.Tools = new Dictionary<int, int>(SiemensShanks[index].Tools);
            SiemensShanks[index] = CopyShank(shank);
            return Ok;
        }

        // Renames a family, in its tools too.
        public CmsError TOOLS_WUpdateFamilyData(string oldName, string newName)
        {
            if (Off(out CmsError err)) return err;
            FamilyModel family = SiemensFamilies.Find(x => x.Name == oldName);
            if (family == null) return NotFound;
            if (string.IsNullOrEmpty(newName) || (newName != oldName && SiemensFamilies.Exists(x => x.Name == newName))) return BadArgs;
            family.Name = newName;
            SiemensTools.Where(x => x.FamilyName == oldName).ToList().ForEach(x => x.FamilyName = newName);
            return Ok;
        }

        public CmsError TOOLS_WUpdatePosition(PositionModel position)
        {
            if (Off(out CmsError err)) return err;
            if (position == null) return BadArgs;
            int index = SiemensPositions.FindIndex(x => x.MagazineId == position.MagazineId && x.PositionId == position.PositionId);
            if (index < 0) return NotFound;
            SiemensPositions[index] = Copy(position);
            return Ok;
        }

        // A tool in a shank or in a magazine cannot be deleted.
        public CmsError TOOLS_WDeleteTool(int id)
        {
            if (Off(out CmsError err)) return err;
            SiemensToolModel tool = SiemensTools.Find(x => x.Id == id);
            if (tool == null) return NotFound;
            if (tool.ShankId != null || Mounted.Any(x => x.ToolId == id)) return BadArgs;
            SiemensTools.Remove(tool);
            return Ok;
        }

        // A shank in a magazine cannot be deleted; its tools are released.
        public CmsError TOOLS_WDeleteShank(int id)
        {
            if (Off(out CmsError err)) return err;
            ShankModel shank = SiemensShanks.Find(x => x.Id == id);
            if (shank == null) return NotFound;
            if (Mounted.Any(x => x.ShankId == id)) return BadArgs;
            SiemensTools.Where(x => x.ShankId == id).ToList().ForEach(x => x.ShankId = null);
            SiemensShanks.Remove(shank);
            return Ok;
        }

        // A family that tools still use cannot be deleted.
        public CmsError TOOLS_WDeleteFamily(string name)
        {
            if (Off(out CmsError err)) return err;
            FamilyModel family = SiemensFamilies.Find(x => x.Name == name);
            if (family == null) return NotFound;
            if (SiemensTools.Exists(x => x.FamilyName == name)) return BadArgs;
            SiemensFamilies.Remove(family);
            return Ok;
        }

        // The edge gets the tool's next free edge id.
        public CmsError TOOLS_WAddEdge(int toolId, ref EdgeModel edge)
        {
            if (Off(out CmsError err)) return err;
            SiemensToolModel tool = SiemensTools.Find(x => x.Id == toolId);
            if (tool == null) return NotFound;
            if (edge == null) return BadArgs;
            edge.Id = NextId(tool.Edges.Select(x => x.Id));
            tool.Edges.Add(Copy(edge));
            return Ok;
        }

        public CmsError TOOLS_WUpdateEdge(int toolId, ref EdgeModel edge)
        {
            if (Off(out CmsError err)) return err;
            if (edge == null) return BadArgs;
            int edgeId = edge.Id;
            SiemensToolModel tool = SiemensTools.Find(x => x.Id == toolId);
            int index = tool == null ? -1 : tool.Edges.FindIndex(x => x.Id == edgeId);
            if (index < 0) return NotFound;
            tool.Edges[index] = Copy(edge);
            return Ok;
        }

        public CmsError TOOLS_WDeleteEdge(int toolId, int edgeId)
        {
            if (Off(out CmsError err)) return err;
            SiemensToolModel tool = SiemensTools.Find(x => x.Id == toolId);
            if (tool == null || tool.Edges.RemoveAll(x => x.Id == edgeId) == 0) return NotFound;
            return Ok;
        }

        // A magazine is known by its positions.
        public CmsError TOOLS_RMountedTools(int magazineId, ref List<MountedToolModel> tools)
        {
            if (Off(out CmsError err)) return err;
            if (!SiemensPositions.Exists(x => x.MagazineId == magazineId)) return NotFound;
            tools = MountedTools.TryGetValue(magazineId, out List<MountedToolModel> held) ? CopyAll(held.OrderBy(x => x.PositionId).ToList()) : new List<MountedToolModel>();
            return Ok;
        }

        // Shanks and tools in no magazine (tools in a shank are not available on their own).
        public CmsError TOOLS_RAvailableTools(ref List<ShankModel> multiTools, ref List<SiemensToolModel> tools)
        {
            if (Off(out CmsError err)) return err;
            multiTools = SiemensShanks.Where(s => !Mounted.Any(m => m.ShankId == s.Id)).Select(CopyShank).ToList();
            tools = SiemensTools.Where(t => t.ShankId == null && !Mounted.Any(m => m.ToolId == t.Id)).Select(CopyTool).ToList();
            return Ok;
        }

        public CmsError TOOLS_WLoadToolInMagazine(int magazineId, NewToolInMagazineModel newTool, ref MountedToolModel mounted)
        {
            if (Off(out CmsError err)) return err;
            if (newTool == null || (newTool.ToolId == null) == (newTool.ShankId == null)) return BadArgs;
            PositionModel position = SiemensPositions.Find(x => x.MagazineId == magazineId && x.PositionId == newTool.PositionId);
            SiemensToolModel tool = SiemensTools.Find(x => x.Id == newTool.ToolId);
            if (position == null || (tool == null && !SiemensShanks.Exists(x => x.Id == newTool.ShankId))) return NotFound;
            if (position.Disabled || tool?.ShankId != null) return BadArgs;
            if (Mounted.Any(x => x.MagazineId == magazineId && x.PositionId == newTool.PositionId)) return DataStructures.MAGAZINE_POSITION_OCCUPIED_ERROR;
            if (Mounted.Any(x => (tool != null && x.ToolId == tool.Id) || (tool == null && x.ShankId == newTool.ShankId))) return BadArgs;
            var placed = new MountedToolModel { MagazineId = magazineId, PositionId = newTool.PositionId, ToolId = newTool.ToolId, ShankId = newTool.ShankId };
            if (!MountedTools.TryGetValue(magazineId, out List<MountedToolModel> held))
                MountedTools[magazineId] = held = new List<MountedToolModel>();
            held.Add(placed);
            mounted = Copy(placed);
            return Ok;
        }

        public CmsError TOOLS_WUnloadToolFromMagazine(int magazineId, int positionId)
        {
            if (Off(out CmsError err)) return err;
            if (!MountedTools.TryGetValue(magazineId, out List<MountedToolModel> held) || held.RemoveAll(x => x.PositionId == positionId) == 0) return NotFound;
            return Ok;
        }

        public CmsError TOOLS_WLoadToolIntoShank(int shankId, int positionId, int toolId)
        {
            if (Off(out CmsError err)) return err;
            ShankModel shank = SiemensShanks.Find(x => x.Id == shankId);
            SiemensToolModel tool = SiemensTools.Find(x => x.Id == toolId);
            if (shank == null || tool == null) return NotFound;
            if (positionId < 1 || positionId > shank.Positions || tool.ShankId != null || Mounted.Any(x => x.ToolId == toolId)) return BadArgs;
            if (shank.Tools.ContainsKey(positionId)) return DataStructures.MAGAZINE_POSITION_OCCUPIED_ERROR;
            shank.Tools[positionId] = toolId;
            tool.ShankId = shankId;
            return Ok;
        }

        public CmsError TOOLS_WUnloadToolFromShank(int shankId, int positionId)
        {
            if (Off(out CmsError err)) return err;
            ShankModel shank = SiemensShanks.Find(x => x.Id == shankId);
            if (shank == null || !shank.Tools.TryGetValue(positionId, out int toolId)) return NotFound;
            shank.Tools.Remove(positionId);
            SiemensTools.Where(x => x.Id == toolId).ToList().ForEach(x => x.ShankId = null);
            return Ok;
        }

        // Starts loading from the TDI into a free position.
        public CmsError TOOLS_WStartTDILoading(ushort magazineId, ushort positionId)
        {
            if (Off(out CmsError err)) return err;
            if (!SiemensPositions.Exists(x => x.MagazineId == magazineId && x.PositionId == positionId)) return NotFound;
            if (Mounted.Any(x => x.MagazineId == magazineId && x.PositionId == positionId)) return DataStructures.MAGAZINE_POSITION_OCCUPIED_ERROR;
            return StartMagazineAction(magazineId, positionId, 0);
        }

        // Starts unloading to the TDI the tool mounted at that position.
        public CmsError TOOLS_WStartTDIUnloading(ushort magazineId, ushort positionId, ushort toolId)
        {
            if (Off(out CmsError err)) return err;
            if (!Mounted.Any(x => x.MagazineId == magazineId && x.PositionId == positionId && x.ToolId == toolId)) return NotFound;
            return StartMagazineAction(magazineId, positionId, toolId);
        }

        // Starts emptying the Balluf tablet into the tool.
        public CmsError TOOLS_WEmptyBallufTablet(SiemensToolModel tool)
        {
            if (Off(out CmsError err)) return err;
            if (tool == null) return BadArgs;
            if (!SiemensTools.Exists(x => x.Id == tool.Id)) return NotFound;
            BallufTablet = CopyTool(tool);
            return Ok;
        }

        public CmsError TOOLS_WAbortBallufTablet()
        {
            if (Off(out CmsError err)) return err;
            if (BallufTablet == null) return NotFound;
            BallufTablet = null;
            return Ok;
        }

        // Starts clearing the tablet of the tool mounted at that position.
        public CmsError TOOLS_WClearBallufTablet(ushort magazineId, ushort positionId, ushort toolId)
        {
            if (Off(out CmsError err)) return err;
            if (!Mounted.Any(x => x.MagazineId == magazineId && x.PositionId == positionId && x.ToolId == toolId)) return NotFound;
            return StartMagazineAction(magazineId, positionId, toolId);
        }

        #endregion
    }
}
