/*
 * Tracks firmware errors reported by a device's control board, power board, heating head and
 * bottom heater. It keeps the currently shown entries in ErrorsToShow, saves entries through the
 * error log repository, and reacts to changes of the workflow status. Setup comes first:
 * SetBoardUuid and SetDeviceSerialNumber supply the ids from which every entry's SourceId,
 * DeviceId and hashed ID are built, and SetDeviceSerialNumber also loads the device's stored
 * active errors. GetDeviceErrorsInitStatusAsync records each board's error bits and closes stored
 * errors the boards now report as off. SetHistoryErrorAsync buffers history reports and, once 64
 * have arrived, rebuilds ErrorsToShow from them, the recorded bits and stored logs. Live reports
 * go through ReceiveNewErrorAsync, and after each change Updates recomputes Count and MaxSeverity,
 * whose changes drive HandleStatusChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others.FwErrorInfo;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.UI.Data.Events;
using Pridanex.HRSoft.Framework.UI.Localization;
using EvdeNo.Common.Annotations;
using log4net;
using Microsoft.Practices.Unity;
using MoreLinq;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
    /// <summary>
    /// The responsiblity of PridanexErrorInfoManager is to describe the total error information of current device or system. 
    /// Purpose of PridanexErrorManager is to:
    ///1. Receive new errors(Start of Error Insensitive Workflow, Single Step Works, Firmware Errors). The manager receives the Firmware Error Number and transforms it to 
    /// corresponding PridanexErrorlog. It also collects all of the firmware error nummber and store it in local db.  
    /// 
    /// The classes, which derive from the AbstractFirmwareEventProcessor has already implment the feasure which can convert the 
    /// "EventPayload" into corresponding number. The user of PridanexErrorManager can use the property "FwErrorNumber" to get a firmware errorNumber
    /// and use the property "ErrorOccuredTime" to get the occurred Time. These properties of AbstractFirmwareEventProcessor(or derived class) can be 
    /// passed to "ReceiveNewErrorAsync" function of PridanexErrorManager(If there is a active error or a inactive error of this AbstractFirmwareEventProcessor(or derived class)). 
    /// 
    /// 2. If there is any new errors, publish an event (FwErrorOccuredEvent) to tell observer (Error UsControl) some error occur.
    /// Firmwaver Error in local IEntity named PridanexErrorlog (PridanexErrorlog is mapped from PridanexFwErrorInfo ):
    /// -- PridanexErrorLog 
    /// -- Saving all firmware error with human readable string (From resource text with the suffix of "Message")
    /// 3. Decide which error is max severity 
    /// 4. Disable Workflow start 
    /// 5. Cancel the Rework of resolderingproces
    /// </summary>
    public class PridanexErrorInfoManager : IPridanexErrorInfoManager, INotifyPropertyChanged,
        IEventHandler<TraceApplicationStatusChangedEvent>, IEventHandler<ConfirmErrorEvent>
    {
        /// <summary>
        /// Upper limit on entries placed into ErrorsToShow when a history batch is processed; a
        /// batch with fewer distinct entries is topped up from stored logs so that the total asked
        /// for reaches this number.
        /// </summary>
        private const int DEFAULT_SHOW_ERROR_NUMBER = 15;
        /// <summary>
        /// SetHistoryErrorAsync only buffers reports until ErrorsSavedInDevice holds this many,
        /// then processes the whole buffer in one pass and clears it.
        /// </summary>
        private const int HISTORY_ERRORS_NUMBER = 64;
        /// <summary>
        /// One logger for the class; debug and warn messages are written only after checking that
        /// the level is enabled.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Stored active errors of the device. SetDeviceSerialNumber appends them,
        /// ProcessActiveErrorsInDB marks those a board now reports as off, and
        /// GetDeviceErrorsInitStatusAsync writes the whole list back on each call.
        /// </summary>
        private readonly List<IPridanexErrorLogEntity> ActiveErrorsInDB = new List<IPridanexErrorLogEntity>();
        private readonly IUnityContainer _container;
        private readonly IDialogService _dialogService;
        private readonly IPridanexErrorLogRepository _errorLogRepository;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Buffer of history entries built by SetHistoryErrorAsync; it is emptied only after a
        /// batch has been turned into ErrorsToShow.
        /// </summary>
        private readonly List<IPridanexErrorLogEntity> ErrorsSavedInDevice = new List<IPridanexErrorLogEntity>();
        /// <summary>
        /// Per-board snapshots of the tracked error bits. GetDeviceErrorsInitStatusAsync fills
        /// them, and ProcessActiveErrorsInDB reads them. FilterErrorList reads them when a history
        /// batch is processed, after which SetHistoryErrorAsync clears them.
        /// </summary>
        private readonly List<FwErrorStatus> InitialBottomHeaterErrorStatus = new List<FwErrorStatus>();
        private readonly List<FwErrorStatus> InitialControlBoardErrorStatus = new List<FwErrorStatus>();
        private readonly List<FwErrorStatus> InitialHeatingHeadErrorStatus = new List<FwErrorStatus>();
        private readonly List<FwErrorStatus> InitialPowerBoardErrorStatus = new List<FwErrorStatus>();
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// The value of this variable is from the event payload.The value can be changed repeately.
        /// When the gradient error comes, the end-user must set the counter value,
        /// otherwise, the PopUp window for counter value will not be shown.
        /// </summary>
        private int _counterValueForGradientError = -100;

        /// <summary>
        /// Each id stays Guid.Empty until SetBoardUuid or SetDeviceSerialNumber runs; entries
        /// created before then carry the empty id as SourceId or DeviceId, and their hashed ID is
        /// built from it.
        /// </summary>
        private Guid _bottomHeaterUuid = Guid.Empty;
        private Guid _controlBoardUuid = Guid.Empty;
        private Guid _deviceGuid = Guid.Empty;
        private Guid _heatingHeadUuid = Guid.Empty;
        private Guid _powerBoardUuid = Guid.Empty;

        #region ErrorInfoManager

        /// <summary>
        /// Binding this Collection in this manager and all listeners which want to get error information should binding same collection
        /// </summary>
        public ConcurrentBag<IPridanexErrorLogEntity> ErrorsToShow { get; set; } = new ConcurrentBag<IPridanexErrorLogEntity>();

        /// <summary>
        /// Constructor, In this Constructor all dependency will be resolved 
        /// </summary>
        /// <param name="eventAggregator">Prism EventAggregator to publish event which can be subscribed</param>
        /// <param name="dialogService">For working with dialog</param>
        /// <param name="localizationService">Localize string</param>
        /// <param name="container"></param>
        /// <param name="databaseManager"></param>
        public PridanexErrorInfoManager(IEventAggregator eventAggregator, IDialogService dialogService,
            ILocalizationService localizationService, IUnityContainer container, IPridanexDatabaseManager databaseManager)
        {
            _eventAggregator = eventAggregator;
            // Subscribing the instance routes TraceApplicationStatusChangedEvent and
            // ConfirmErrorEvent to the two HandleEvent methods below.
            _eventAggregator.Subscribe(this);
            _dialogService = dialogService;
            _localizationService = localizationService;
            _container = container;
            // The repository is taken once from the unit of work and used for every later read and
            // save of error logs.
            _errorLogRepository = databaseManager.UnitOfWork.ErrorLogRepository;
            ErrorsSavedInDevice.Clear();
        }

        #endregion ErrorInfoManager

        #region Property

        /// <summary>
        /// Controlling sensor from the last TraceApplicationStatusChangedEvent; null until one
        /// arrives or when the event carries none.
        /// </summary>
        private PridanexSensorType? _controlSensor;

        /// <summary>
        /// The setter only notifies; the sensor-based re-rating runs when TracedApplicationStatus
        /// is set, which HandleEvent does right after setting this property.
        /// </summary>
        public PridanexSensorType? ControlSensor
        {
            get => _controlSensor;
            set
            {
                _controlSensor = value;
                OnPropertyChanged();
            }
        }

        private int _count;

        /// <summary>
        /// In the shown code, Count is written only by Updates; it is the number of entries the
        /// error display should count, with Warning entries always left out.
        /// </summary>
        public int Count
        {
            get => _count;
            set
            {
                _count = value;
                OnPropertyChanged();
            }
        }

        #region EventHandle

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion EventHandle

        private int _errorListStatus;

        private PridanexErrorSeverity _maxSeverity;


        /// <summary>
        /// Notifies and runs the status handling only when the value really changes. The handling
        /// calls Updates, which may assign MaxSeverity again; the change check ends that nesting
        /// once Updates computes the same value.
        /// </summary>
        public PridanexErrorSeverity MaxSeverity
        {
            get => _maxSeverity;
            set
            {
                if (MaxSeverity != value)
                {
                    _maxSeverity = value;
                    OnPropertyChanged();
                    HandleStatusChanged();
                }
            }
        }


        /// <summary>
        /// Resolved lazily by IsNotError through ResolveSysteBoardControlManager and then kept for
        /// later calls; it stays null while resolution fails.
        /// </summary>
        private IPridanexSystemBoardControlManager _systemBoardControlManager;

        /// <summary>
        /// Currently traced page
        /// </summary>
        private TraceApplicationStatus _tracedApplicationStatus;

        /// <summary>
        /// Unlike MaxSeverity, this setter runs the status handling on every assignment, even with
        /// an unchanged value, so each status event repeats the re-rating and the published
        /// actions.
        /// </summary>
        public TraceApplicationStatus TracedApplicationStatus
        {
            get => _tracedApplicationStatus;
            set
            {
                _tracedApplicationStatus = value;
                OnPropertyChanged();
                HandleStatusChanged();
            }
        }

        #endregion


        /// <summary>
        /// Set the Board's Uuid
        /// </summary>
        /// <param name="board"></param>
        /// <param name="uuid"></param>
        public void SetBoardUuid(HR550BoardTypes board, Guid uuid)
        {
            // SatelliteBottomHeater sets the bottom heater uuid; other board types are ignored.
            if (board == HR550BoardTypes.ControlBoard)
            {
                // The stored uuid becomes the SourceId of later entries from this board and is
                // hashed together with the firmware error id into their ID; entries created before
                // this call use Guid.Empty instead.
                _controlBoardUuid = uuid;
            }
            else if (board == HR550BoardTypes.PowerBoard)
            {
                _powerBoardUuid = uuid;
            }
            else if (board == HR550BoardTypes.SatelliteHeatingHead)
            {
                _heatingHeadUuid = uuid;
            }
            else if (board == HR550BoardTypes.SatelliteBottomHeater)
            {
                _bottomHeaterUuid = uuid;
            }
        }

        #region PridanexErrorManager Interface IPridanexErrorManager

        /// <summary>
        /// receives new counter value for gradient error
        /// </summary>
        /// <param name="counterValue"></param>
        public void ReceiveNewGradientErrorCounterValue(int counterValue)
        {
            // The value is stored on every call, but only a value of exactly 1 publishes the
            // event, on a background thread; each further call with 1 publishes it again, and any
            // other value does nothing more.
            _counterValueForGradientError = counterValue;
            if (_counterValueForGradientError == 1)
            {
                //Pub an Event to notify HrSoftDialogControl to show
                _eventAggregator?.Publish(new GradientErrorInfoOccuredEvent(),
                    PublicationThread.BackgroundThread);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(@"Gradient error comes and pop up is ready.");
                }
            }
        }

        /// <summary>
        /// Get the initial device error status, if the device start normally or atferwareds or device is not in Error Status
        /// then all of returned  error status should be inactive. If there are still some active error of device(current hotair system),
        /// the appropriate error is reported to pop out the error modal dialog. 
        /// </summary>
        /// <param name="status"></param>
        /// <param name="boardType"></param>
        /// <returns></returns>
        public async Task GetDeviceErrorsInitStatusAsync(List<bool> status, HR550BoardTypes boardType)
        {
            // Each board branch rebuilds only its own status list and needs at least 128 bits. A
            // null or shorter list returns at once, skipping the stored-error processing and the
            // save below. A board type outside these four leaves every list unchanged but still
            // runs that processing.
            if (boardType == HR550BoardTypes.ControlBoard)
            {
                if (status == null || status.Count < 128) return;
                InitialControlBoardErrorStatus.Clear();
                for (var i = 0; i < status.Count; i++)
                {
                    // Only these bit positions are tracked for this board. The position is cast
                    // directly to PridanexFwErrorNumber, so bit i stands for the error whose
                    // numeric value is i.
                    if (i == 0 || i == 1 || i == 2 || i == 3 || i == 16 || i == 17 || i == 18 || i == 19 || i == 20 || i == 21
                        || i == 28 || i == 30 || i == 29 || i == 63 || i == 64 || i == 65 || i == 66 || i == 67
                        || i == 68 || i == 80 || i == 81 || i == 96 || i == 102 || i == 29 || i == 32 || i == 33 || i == 34 || i == 35
                        || i == 36 || i == 37 || i == 38 || i == 39 || i == 40)
                    {
                        InitialControlBoardErrorStatus.Add(new FwErrorStatus
                        {
                            ErrorSource = PridanexErrorSourceType.ControlBoard,
                            ErrorNumber = (PridanexFwErrorNumber)i,
                            IsActive = status[i]
                        });
                    }
                }
            }
            else if (boardType == HR550BoardTypes.PowerBoard)
            {
                if (status == null || status.Count < 128) return;
                InitialPowerBoardErrorStatus.Clear();
                for (var i = 0; i < status.Count; i++)
                {
                    // The power board contributes only these six positions, tagged with the
                    // PowerBoard source.
                    if (i == 0 || i == 1 || i == 2 || i == 3 || i == 101 || i == 29)
                    {
                        InitialPowerBoardErrorStatus.Add(new FwErrorStatus
                        {
                            ErrorSource = PridanexErrorSourceType.PowerBoard,
                            ErrorNumber = (PridanexFwErrorNumber)i,
                            IsActive = status[i]
                        });
                    }
                }
            }
            else if (boardType == HR550BoardTypes.SatelliteBottomHeater)
            {
                if (status == null || status.Count < 128) return;
                InitialBottomHeaterErrorStatus.Clear();
                for (var i = 0; i < status.Count; i++)
                {
                    // Entries from this board are tagged BottomHeater, and those from the heating
                    // head below are tagged TopHeater. ProcessActiveErrorsInDB pairs stored errors
                    // with these entries by number and source, so a stored error with another
                    // source tag is never closed here.
                    if (i == 0 || i == 1 || i == 2 || i == 3 || i == 99 || i == 100 || i == 18 || i == 16
                        || i == 17 || i == 19 || i == 20 || i == 21 || i == 22 || i == 23 || i == 24 || i == 25
                        || i == 26 || i == 27 || i == 29 || i == 53 || i == 54 || i == 55)
                    {
                        InitialBottomHeaterErrorStatus.Add(new FwErrorStatus
                        {
                            ErrorSource = PridanexErrorSourceType.BottomHeater,
                            ErrorNumber = (PridanexFwErrorNumber)i,
                            IsActive = status[i]
                        });
                    }
                }
            }
            else if (boardType == HR550BoardTypes.SatelliteHeatingHead)
            {
                if (status == null || status.Count < 128) return;
                InitialHeatingHeadErrorStatus.Clear();
                for (var i = 0; i < status.Count; i++)
                {
                    if (i == 0 || i == 1 || i == 2 || i == 3 || i == 97 || i == 98
                        || i == 103 || i == 29 || i == 44 || i == 45 || i == 46 || i == 47 || i == 48 || i == 49
                        || i == 50 || i == 48 || i == 52)
                    {
                        InitialHeatingHeadErrorStatus.Add(new FwErrorStatus
                        {
                            ErrorSource = PridanexErrorSourceType.TopHeater,
                            ErrorNumber = (PridanexFwErrorNumber)i,
                            IsActive = status[i]
                        });
                    }
                }
            }

            // All four lists are applied, not only the one just rebuilt, so lists filled by
            // earlier calls are matched again. A stored error that a board reports as off becomes
            // inactive and confirmed; every other stored error keeps its state.
            ProcessActiveErrorsInDB(InitialBottomHeaterErrorStatus);
            ProcessActiveErrorsInDB(InitialControlBoardErrorStatus);
            ProcessActiveErrorsInDB(InitialHeatingHeadErrorStatus);
            ProcessActiveErrorsInDB(InitialPowerBoardErrorStatus);
            // The entire ActiveErrorsInDB list is written on each call, including entries that
            // this call left unchanged.
            await SaveErrorsAsync(ActiveErrorsInDB).ConfigureAwait(false);
        }

        /// <summary>
        /// set the device serialnumber   (Attention)
        /// </summary>
        /// <param name="serialNumber"></param>
        public void SetDeviceSerialNumber(string serialNumber)
        {
            // A blank or null serial number leaves the device id and the loaded errors unchanged.
            if (string.IsNullOrWhiteSpace(serialNumber))
                return;
            // The device id is derived from the serial number by HashHelper and becomes the
            // DeviceId of new entries and the key for loading and taking this device's stored
            // logs.
            _deviceGuid = HashHelper.HashGuid(serialNumber);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(
                    $@"Device Id before hash is '{serialNumber}', after hash'{_deviceGuid}'");
            }
            //  Reload the Active Errors in device from the Db.
            ActiveErrorsInDB.AddRange(_errorLogRepository.GetAllActiveErrorsOfDevice(_deviceGuid));
        }

        /// <summary>
        /// set the realtimehistory error
        /// </summary>
        /// <param name="errorNumber"></param>
        /// <param name="errorIntId"></param>
        /// <param name="isActive"></param>
        /// <param name="boardType"></param>
        /// <returns></returns>
        public async Task SetHistoryErrorAsync(PridanexFwErrorNumber errorNumber, int errorIntId,
            bool isActive, HR550BoardTypes boardType)
        {
            // The entry starts with the reported active flag and unconfirmed; its severity and
            // message are set later by Assign, inside FilterErrorList.
            var errorlog = new PridanexErrorLogEntity
            {
                Error = errorNumber,
                IsConfirmed = false,
                IsActive = isActive,
                ErrorId = errorIntId,
                DeviceId = _deviceGuid,
                ErrorDisappearedTime = null
            };
            // The ID hashes the board uuid's text followed by the firmware id, so the same board
            // and id give the same ID as an active report in ReceiveNewErrorAsync. Example:
            // firmware id 7 hashes the uuid string with "7" appended. Any other board type leaves
            // ErrorSource, ID and SourceId at their defaults.
            if (boardType == HR550BoardTypes.ControlBoard)
            {
                errorlog.ErrorSource = PridanexErrorSourceType.ControlBoard;
                errorlog.ID = HashHelper.HashGuid(_controlBoardUuid + errorIntId.ToString());
                errorlog.SourceId = _controlBoardUuid;
            }
            else if (boardType == HR550BoardTypes.PowerBoard)
            {
                errorlog.ErrorSource = PridanexErrorSourceType.PowerBoard;
                errorlog.ID = HashHelper.HashGuid(_powerBoardUuid + errorIntId.ToString());
                errorlog.SourceId = _powerBoardUuid;
            }
            else if (boardType == HR550BoardTypes.SatelliteBottomHeater)
            {
                errorlog.ErrorSource = PridanexErrorSourceType.BottomHeater;
                errorlog.ID = HashHelper.HashGuid(_bottomHeaterUuid + errorIntId.ToString());
                errorlog.SourceId = _bottomHeaterUuid;
            }
            else if (boardType == HR550BoardTypes.SatelliteHeatingHead)
            {
                errorlog.ErrorSource = PridanexErrorSourceType.TopHeater;
                errorlog.ID = HashHelper.HashGuid(_heatingHeadUuid + errorIntId.ToString());
                errorlog.SourceId = _heatingHeadUuid;
            }
            // add errors in device
            ErrorsSavedInDevice.Add(errorlog);
            // Example: the first 63 calls only buffer and return; the 64th call processes all 64
            // buffered entries together.
            if (ErrorsSavedInDevice.Count < HISTORY_ERRORS_NUMBER)
                return;
            // The buffer is split by source so that each part is filtered against its own board's
            // status snapshot.
            var controlBoardErrors = ErrorsSavedInDevice.Where(e => e.ErrorSource == PridanexErrorSourceType.ControlBoard).ToList();
            var powerBoardErrors = ErrorsSavedInDevice.Where(e => e.ErrorSource == PridanexErrorSourceType.PowerBoard).ToList();
            var bottomHeaterErrors = ErrorsSavedInDevice.Where(e => e.ErrorSource == PridanexErrorSourceType.BottomHeater).ToList();
            var heatingHeadErrors = ErrorsSavedInDevice.Where(e => e.ErrorSource == PridanexErrorSourceType.TopHeater).ToList();

            // ErrorsToShow is replaced with an empty bag, so entries shown before this batch are
            // dropped and the list is rebuilt only from this batch and stored logs.
            ErrorsToShow = new ConcurrentBag<IPridanexErrorLogEntity>();
            var errors = new List<IPridanexErrorLogEntity>();
            errors.AddRange(FilterErrorList(controlBoardErrors, InitialControlBoardErrorStatus));
            // Each status list is cleared after use. A later batch without a new
            // GetDeviceErrorsInitStatusAsync call gets empty lists, and FilterErrorList then
            // returns nothing for it.
            InitialControlBoardErrorStatus.Clear();

            errors.AddRange(FilterErrorList(powerBoardErrors, InitialPowerBoardErrorStatus));
            InitialPowerBoardErrorStatus.Clear();

            errors.AddRange(FilterErrorList(bottomHeaterErrors, InitialBottomHeaterErrorStatus));
            InitialBottomHeaterErrorStatus.Clear();

            errors.AddRange(FilterErrorList(heatingHeadErrors, InitialHeatingHeadErrorStatus));
            InitialHeatingHeadErrorStatus.Clear();
            // DistinctBy is deferred, so the count and the later enumeration each walk the errors
            // list again. The key includes the source, so one error number reported by two boards
            // counts twice.
            var distinctErrorsList = errors.DistinctBy(e => new { e.IsActive, e.Error, e.ErrorSource });
            var errorCount = distinctErrorsList.Count();
            // With 15 or more distinct entries, active ones come first, because false sorts before
            // true in OrderBy(!IsActive), and only the first 15 are shown. Example: 20 distinct
            // entries, 6 active, show all 6 active and 9 inactive; none are saved as stored-log
            // fillers.
            if (errorCount >= DEFAULT_SHOW_ERROR_NUMBER)
            {
                foreach (var error in distinctErrorsList.OrderBy(e => !e.IsActive).Take(DEFAULT_SHOW_ERROR_NUMBER))
                {
                    ErrorsToShow.Add(error);
                }
            }
            else
            {
                // Below 15, every entry of errors is added, duplicates included, and stored logs
                // fill the gap. Example: 4 distinct entries ask the repository for 11 logs of the
                // device.
                foreach (var error in errors)
                {
                    ErrorsToShow.Add(error);
                }
                var storedErrors = _errorLogRepository?.TakeErrorLogsOfDevice(_deviceGuid, DEFAULT_SHOW_ERROR_NUMBER - errorCount);
                // A null result, which also comes from a null repository, ends the method here:
                // the buffer is not cleared and nothing is published, recounted or saved on this
                // call.
                if (storedErrors == null) return;
                for (var i = 0; i < storedErrors.Count; i++)
                {
                    var storedError = storedErrors[i];
                    // Stored logs that do not count as errors under the current conditions, such
                    // as the force sensor level, are skipped.
                    if (IsNotError(storedError.Error, storedError.ErrorSource, storedError.IsActive))
                    {
                        continue;
                    }
                    // Severity is re-rated for the current workflow status and control sensor
                    // before the stored log is shown.
                    storedError = Assign(storedError);
                    storedError.ErrorMessage = _localizationService?.GetStringByKey(
                        $"{storedError.Error}Message");
                    //  check duplicaton.
                    if (ErrorsToShow.Count(err =>
                            err.IsActive && storedError.IsActive &&
                            err.Error == storedError.Error && err.ErrorSource == storedError.ErrorSource) <= 0)
                    {
                        // An active stored log is skipped when an active entry with the same
                        // number and source is already shown; inactive stored logs are always
                        // added, even when repeated.
                        ErrorsToShow.Add(storedError);
                    }
                }
            }
            // Emptying the buffer restarts the count toward the next batch of 64.
            ErrorsSavedInDevice.Clear();
            // After the list event and the recount, only the fresh batch entries are saved; stored
            // logs pulled in to fill the list are not written again.
            _eventAggregator.Publish(new UpdateErrorListEvent());
            Updates();
            await SaveErrorsAsync(errors).ConfigureAwait(false);
        }

        /// <summary>
        /// handle the traceapplicationstatuschanged event
        /// </summary>
        /// <param name="event"></param>
        public void HandleEvent(TraceApplicationStatusChangedEvent @event)
        {
            // A null event clears ControlSensor and falls back to OutsideWorkflow. The sensor is
            // set first so the re-rating triggered by the status assignment below already uses the
            // new sensor.
            ControlSensor = @event?.ControlSensor;
            TracedApplicationStatus = @event?.TracedApplicationStatus ?? TraceApplicationStatus.OutsideWorkflow;
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Application is navigate to '{TracedApplicationStatus}'");
            }
        }

        /// <summary>
        /// Handle the confirm error event
        /// </summary>
        /// <param name="event"></param>
        public async void HandleEvent(ConfirmErrorEvent @event)
        {
            // With nothing shown there is nothing to confirm, and nothing is recounted or saved.
            if (ErrorsToShow == null || ErrorsToShow.Count <= 0)
                return;
            var errorList = ErrorsToShow.ToList();
            for (var i = 0; i < errorList.Count; i++)
            {
                // Only inactive entries are confirmed; active ones stay unconfirmed, so they keep
                // counting in Updates until they go inactive and are confirmed by a later event.
                if (errorList[i].IsConfirmed || errorList[i].IsActive)
                    continue;
                errorList[i].IsConfirmed = true;
            }
            // Rebuilding the bag and running Updates makes confirmed inactive entries drop out of
            // Count; when every entry is confirmed, MaxSeverity falls to Information and Count to
            // 0.
            ErrorsToShow = new ConcurrentBag<IPridanexErrorLogEntity>(errorList);
            Updates();

            try
            {
                // Every shown entry is saved again, not only the ones just confirmed; a failing
                // save is only logged as a warning.
                await SaveErrorsAsync(ErrorsToShow.ToList()).ConfigureAwait(false);
            }
            catch (Exception exp)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"Exception occurs in PridanexErrorManager.", exp);
                }
            }
        }

        /// <summary>
        /// Receives the new FW error information
        /// </summary>
        /// <param name="errorNumber">error number from device</param>
        /// <param name="errorIntId">error int Id from device </param>
        /// <param name="currentErrorActive">flag of activation</param>
        /// <param name="errorOccuredtime">occured error time</param>
        /// <param name="errorSource">The source of getting errors</param>
        /// <param name="parameter"></param>
        public async Task ReceiveNewErrorAsync(PridanexFwErrorNumber errorNumber, int errorIntId, bool currentErrorActive,
            DateTime errorOccuredtime, PridanexErrorSourceType errorSource, object parameter = null)
        {
            // Reports judged not to be errors end here, without creating, showing or saving an
            // entry.
            if (IsNotError(errorNumber, errorSource, currentErrorActive))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(
                        $@"Error information with errorNumber '{errorNumber}', error source '{errorSource}' is ignored, because it is not regarded as error.");
                }
                return;
            }
            var error = new PridanexErrorLogEntity
            {
                Error = errorNumber,
                ErrorSource = errorSource,
                IsConfirmed = false,
                ErrorId = errorIntId,
                IsActive = currentErrorActive,
                DeviceId = _deviceGuid
            };
            // A source outside these four leaves SourceId at its default.
            if (errorSource == PridanexErrorSourceType.ControlBoard) error.SourceId = _controlBoardUuid;
            else if (errorSource == PridanexErrorSourceType.PowerBoard) error.SourceId = _powerBoardUuid;
            else if (errorSource == PridanexErrorSourceType.BottomHeater) error.SourceId = _bottomHeaterUuid;
            else if (errorSource == PridanexErrorSourceType.TopHeater) error.SourceId = _heatingHeadUuid;
            // Active reports get the same hashed ID that SetHistoryErrorAsync builds for that
            // board and firmware id. Inactive reports get Guid.Empty and only a disappeared time;
            // they serve only to find the matching shown entry and are not saved themselves.
            if (currentErrorActive)
            {
                error.ID = HashHelper.HashGuid(error.SourceId + errorIntId.ToString());
                error.ErrorOccuredTime = errorOccuredtime;
            }
            else
            {
                error.ID = Guid.Empty;
                error.ErrorDisappearedTime = errorOccuredtime;
            }

            if (error.Error == PridanexFwErrorNumber.GradientError)
            {
                DebugHelper.WriteLineAsync(
                    $@"YYYYYYYYYYYYYYYYYYYYY>>>>>>>>>>>>>>>>>>>>GradientError active information:{currentErrorActive}");
            }
            //  If it is a active error, it will be directly added to list
            if (currentErrorActive)
            {
                // A second active report for an error number and source that is already shown is
                // dropped without saving. GradientError is stored inactive by
                // ProcessActiveErrorInfoAsync, so this check never matches it, and each active
                // report of it is added and saved again.
                if (ErrorsToShow.Count(e => e.IsActive && e.Error == errorNumber && e.ErrorSource == errorSource) >= 1)
                {
                    return;
                }
                // The new entry is rated, announced, added to ErrorsToShow, counted and saved, in
                // that order.
                await ProcessActiveErrorInfoAsync(error).ConfigureAwait(false);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(
                        $@"Error with error number '{error.Error}' and error source'{error.ErrorSource}' errorMessage'{error.ErrorMessage}' occurs.");
                }
            }
            // if it is a inactive error, firstly updating the list, then save to database, 
            else
            {
                if (error.Error == PridanexFwErrorNumber.GradientError)
                {
                    DebugHelper.WriteLineAsync($@"YYYYYYYYYYYYYYYYYYYYY>>>>>>>>>>>>>>>>>>>>Before Processing inactive gradient Error");
                }
                // The inactive report updates an already shown active entry with the same number
                // and source; with no such entry it has no effect.
                await ProcessInactiveErrorInfoAsync(error).ConfigureAwait(false);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(
                        $@"Error with error number '{error.Error}' and error source'{error.ErrorSource}' error Message'{error.ErrorMessage}' disappears.");
                }
            }
        }

        #endregion

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // The property name comes from CallerMemberName, so each property setter passes its
            // own name without naming it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private IPridanexErrorLogEntity Assign(IPridanexErrorLogEntity errorLog)
        {
            // Rates severity from the error number and, for some groups, from the current workflow
            // status or control sensor, then loads the message. Errors not listed keep the
            // severity they already have. The message key is the enum name plus "Message":
            // GradientError looks up "GradientErrorMessage", and
            // SensorOffsetChangedMessage looks up "SensorOffsetChangedMessageMessage".
            if (errorLog.Error == PridanexFwErrorNumber.AutoWaitHeatersNotReadyError ||
                errorLog.Error == PridanexFwErrorNumber.BoardInterLockCounterTooHigh ||
                errorLog.Error == PridanexFwErrorNumber.GradientError)
                errorLog.ErrorSeverity = PridanexErrorSeverity.SpecialError;
            else if (errorLog.Error == PridanexFwErrorNumber.SensorOffsetChangedMessage)
                errorLog.ErrorSeverity = PridanexErrorSeverity.Uncertain;
            else if (errorLog.Error == PridanexFwErrorNumber.SheduleForNonVolatileExceedsHardMessage ||
                     errorLog.Error == PridanexFwErrorNumber.SheduleForNonVolatileExceedsSoftMessage ||
                     errorLog.Error == PridanexFwErrorNumber.SafeHardLimitsFaultMessage ||
                     errorLog.Error == PridanexFwErrorNumber.SafetySoftWareMessage ||
                     errorLog.Error == PridanexFwErrorNumber.SetValueExeedsAbsoluteMessage ||
                     errorLog.Error == PridanexFwErrorNumber.SetValueExeedsSafMessage ||
                     errorLog.Error == PridanexFwErrorNumber.NTCSignalOutOfRange)
            {
                // This group is informational during a rework run and Error otherwise.
                // DeviceHotErrorHandling re-applies the same rule to active entries when the
                // status changes.
                if (TracedApplicationStatus == TraceApplicationStatus.InsideWorkflow)
                    errorLog.ErrorSeverity = PridanexErrorSeverity.Uncertain;
                else
                    errorLog.ErrorSeverity = PridanexErrorSeverity.Error;
            }
            else if (errorLog.Error == PridanexFwErrorNumber.WarningComPollToPridanexControlBoard ||
                     errorLog.Error == PridanexFwErrorNumber.ErrorComPollToPridanexControlBoard ||
                     errorLog.Error == PridanexFwErrorNumber.ControlBoardFaultMessage ||
                     errorLog.Error == PridanexFwErrorNumber.SwitchESDConditionOnMessage ||
                     errorLog.Error == PridanexFwErrorNumber.SwitchESDConditionOffMessage ||
                     errorLog.Error == PridanexFwErrorNumber.esdShutdownError ||
                     errorLog.Error == PridanexFwErrorNumber.OverVoltageMessage ||
                     errorLog.Error == PridanexFwErrorNumber.UnderVoltageMessage ||
                     errorLog.Error == PridanexFwErrorNumber.VoltageRatedMessage ||
                     errorLog.Error == PridanexFwErrorNumber.ControlBoardOverTemperatureMessage)
                errorLog.ErrorSeverity = PridanexErrorSeverity.Error;
            else if (errorLog.Error == PridanexFwErrorNumber.DipSwitchResetError ||
                     errorLog.Error == PridanexFwErrorNumber.FirmWareResetError)
                errorLog.ErrorSeverity = PridanexErrorSeverity.FatalError;
            else if (errorLog.Error == PridanexFwErrorNumber.HardwareFaultOnUartMessage ||
                     errorLog.Error == PridanexFwErrorNumber.FanConnectedMessage ||
                     errorLog.Error == PridanexFwErrorNumber.HUBFailMessage ||
                     errorLog.Error == PridanexFwErrorNumber.ExternSensorFail1Message ||
                     errorLog.Error == PridanexFwErrorNumber.SensorError2Message ||
                     errorLog.Error == PridanexFwErrorNumber.SensorError3Message ||
                     errorLog.Error == PridanexFwErrorNumber.ExternSensorFail3Message ||
                     errorLog.Error == PridanexFwErrorNumber.SensorCommunincationFaultMessage ||
                     errorLog.Error == PridanexFwErrorNumber.HUBOverLoadMessage)
                errorLog.ErrorSeverity = PridanexErrorSeverity.Information;
            else if (errorLog.Error == PridanexFwErrorNumber.OutputSensorErrorInActualTemperatureValue
                     || errorLog.Error == PridanexFwErrorNumber.OutputSensorErrorIsOutOfAbsoluteRange
                     || errorLog.Error == PridanexFwErrorNumber.OutputSensorErrorSuddenChange)
            {
                // Only errors of the sensor in control count as Error. A null ControlSensor
                // rates all three sensor groups Warning.
                if (ControlSensor == PridanexSensorType.Output)
                    errorLog.ErrorSeverity = PridanexErrorSeverity.Error;
                else
                    errorLog.ErrorSeverity = PridanexErrorSeverity.Warning;
            }
            else if (errorLog.Error == PridanexFwErrorNumber.TcBoardSensorErrorInActualTemperatureValue
                     || errorLog.Error == PridanexFwErrorNumber.TcBoardSensorErrorIsOutOfAbsoluteRange
                     || errorLog.Error == PridanexFwErrorNumber.TcBoardSensorErrorSuddenChange)
            {
                // Same rule as the output sensor group above, with the TC board sensor as the
                // controlling one.
                if (ControlSensor == PridanexSensorType.TcBoardSensor)
                    errorLog.ErrorSeverity = PridanexErrorSeverity.Error;
                else
                    errorLog.ErrorSeverity = PridanexErrorSeverity.Warning;
            }
            else if (errorLog.Error == PridanexFwErrorNumber.ExtSensorErrorInActualTemperatureValue
                     || errorLog.Error == PridanexFwErrorNumber.ExtSensorErrorIsOutOfAbsoluteRange
                     || errorLog.Error == PridanexFwErrorNumber.ExtSensorErrorSuddenChange)
            {
                // Same rule again, with the external sensor as the controlling one.
                if (ControlSensor == PridanexSensorType.Extern)
                    errorLog.ErrorSeverity = PridanexErrorSeverity.Error;
                else
                    errorLog.ErrorSeverity = PridanexErrorSeverity.Warning;
            }
            errorLog.ErrorMessage = _localizationService?.GetStringByKey($"{errorLog.Error}Message");
            return errorLog;
        }

        private void DeliverActiveError(IPridanexErrorLogEntity errorlog)
        {
            // Published without naming a thread, unlike the gradient event, and before the entry
            // is added to ErrorsToShow or counted.
            _eventAggregator?.Publish(new FwErrorOccuredEvent(errorlog));
        }

        /// <summary>
        /// Re-rates the group that Assign treats as informational during a rework run, for the
        /// current status. Only active entries change; inactive ones keep the severity they had.
        /// Every status other than InsideWorkflow, StartWorkflow included, takes the Error branch.
        /// </summary>
        private void DeviceHotErrorHandling()
        {
            var errors = ErrorsToShow.ToList();
            if (TracedApplicationStatus == TraceApplicationStatus.InsideWorkflow)
            {
                for (var i = 0; i < errors.Count; i++)
                {
                    var error = errors[i];
                    if (error.Error == PridanexFwErrorNumber.SheduleForNonVolatileExceedsHardMessage ||
                        error.Error == PridanexFwErrorNumber.SheduleForNonVolatileExceedsSoftMessage ||
                        error.Error == PridanexFwErrorNumber.SafeHardLimitsFaultMessage ||
                        error.Error == PridanexFwErrorNumber.SafetySoftWareMessage ||
                        error.Error == PridanexFwErrorNumber.SetValueExeedsAbsoluteMessage ||
                        error.Error == PridanexFwErrorNumber.SetValueExeedsSafMessage ||
                        error.Error == PridanexFwErrorNumber.NTCSignalOutOfRange)
                    {
                        if (error.IsActive)
                            errors[i].ErrorSeverity = PridanexErrorSeverity.Uncertain;
                    }
                }
            }
            else
            {
                for (var i = 0; i < errors.Count; i++)
                {
                    var error = errors[i];
                    if (error.Error == PridanexFwErrorNumber.SheduleForNonVolatileExceedsHardMessage ||
                        error.Error == PridanexFwErrorNumber.SheduleForNonVolatileExceedsSoftMessage ||
                        error.Error == PridanexFwErrorNumber.SafeHardLimitsFaultMessage ||
                        error.Error == PridanexFwErrorNumber.SafetySoftWareMessage ||
                        error.Error == PridanexFwErrorNumber.SetValueExeedsAbsoluteMessage ||
                        error.Error == PridanexFwErrorNumber.SetValueExeedsSafMessage ||
                        error.Error == PridanexFwErrorNumber.NTCSignalOutOfRange)
                    {
                        if (error.IsActive)
                            errors[i].ErrorSeverity = PridanexErrorSeverity.Error;
                    }
                }
            }
            // The rebuilt bag replaces ErrorsToShow; TcErrorHandling does the same, so the two run
            // one after the other in HandleSpecialErrors.
            ErrorsToShow = new ConcurrentBag<IPridanexErrorLogEntity>(errors);
        }

        /// <summary>
        /// Turns one board's history entries and its status snapshot into the entries to show.
        /// Entries numbered -1 or not counted as errors are removed from the passed list itself.
        /// Inactive history entries, and active ones whose number is not in the status list, are
        /// not returned.
        /// </summary>
        private List<IPridanexErrorLogEntity> FilterErrorList(List<IPridanexErrorLogEntity> errorlist, List<FwErrorStatus> statusList)
        {
            //  Be compatible the not existed flag.
            var innerErrors = errorlist.Where(e => (int)e.Error == -1).ToList();
            for (var i = 0; i < innerErrors.Count; i++)
                errorlist.Remove(innerErrors[i]);
            var noerrors = errorlist.Where(e => IsNotError(e.Error, e.ErrorSource, e.IsActive)).ToList();
            for (var i = 0; i < noerrors.Count; i++)
                errorlist.Remove(noerrors[i]);
            // The list holds one source, so the key needs only the active flag and number; only
            // the first active entry per number is kept for matching.
            var resources = errorlist
                .DistinctBy(err => new { err.IsActive, Error = err.Error }).Where(e => e.IsActive).ToList();
            var errorStatus = new List<IPridanexErrorLogEntity>();
            if (statusList != null)
            {
                // Example: history holds active A and B, and the status list has A off, B on and C
                // on. A comes back inactive, confirmed and disappeared now; B comes back active
                // with an occurred time of now; C is a new active entry. A history number missing
                // from the status list is not returned.
                for (var i = 0; i < statusList.Count; i++)
                {
                    var status = statusList[i];
                    if (resources.Select(e => e.Error).Contains(status.ErrorNumber))
                    {
                        var error = resources.FirstOrDefault(e => e.Error == status.ErrorNumber);
                        if (error == null || IsNotError(error.Error, error.ErrorSource, error.IsActive))
                        {
                            continue;
                        }

                        if (status.IsActive == false)
                        {
                            error.IsActive = false;
                            error.IsConfirmed = true;
                            error.ErrorDisappearedTime = DateTime.Now;
                            errorStatus.Add(error);
                        }
                        else if (status.IsActive == true)
                        {
                            error.IsActive = status.IsActive;
                            error.ErrorOccuredTime = DateTime.Now;
                            errorStatus.Add(error);
                        }
                    }
                    else
                    {
                        if (status.IsActive == false)
                            continue;
                        // A bit set without a matching history entry creates a new entry, which
                        // has no ID, DeviceId or SourceId set, unlike entries from
                        // SetHistoryErrorAsync.
                        var errorlog = new PridanexErrorLogEntity
                        {
                            ErrorSource = status.ErrorSource,
                            Error = status.ErrorNumber,
                            ErrorOccuredTime = DateTime.Now,
                            IsActive = status.IsActive
                        };
                        if (IsNotError(errorlog.Error, errorlog.ErrorSource, errorlog.IsActive))
                            continue;
                        errorStatus.Add(errorlog);
                    }
                }
                foreach (var errlog in errorStatus)
                {
                    // Severity and message are set for every returned entry. A null status list
                    // skips this block and returns an empty list.
                    Assign(errlog);
                }
            }
            return errorStatus;
        }

        private void HandleErrorByStartWorkflow()
        {
            // Re-rating and recounting come first, so the check below sees the current
            // MaxSeverity. Severity comparisons rely on the enum's numeric order.
            HandleSpecialErrors();
            // Starting a workflow is blocked at Error and above; below that only the list is
            // refreshed.
            if (MaxSeverity >= PridanexErrorSeverity.Error)
            {
                // Only true is published here; a lower severity does not publish false from this
                // path.
                _eventAggregator.Publish(new DisableWorkflowStartEvent(true));
            }

            _eventAggregator.Publish(new UpdateErrorListEvent());
        }

        /// <summary>
        /// No dialog is shown inside a rework run. At Error and above, the run is cancelled
        /// and the workflow is frozen with a hint text.
        /// </summary>
        private void HandleErrorInsiderWorkflow()
        {
            //If we are in a Workflow (inside workflow), we shoud do the specific operation depend on the concrete severity
            HandleSpecialErrors();
            //We do not dispaly the error dialog when the application is in workflow
            if (MaxSeverity >= PridanexErrorSeverity.Error)
            {
                // The rework run is cancelled first, then the workflow gets the localized hint as
                // an Error notification.
                _eventAggregator.Publish(new CancelReworkWorkflowEvent());
                //Publish an event to notify workflow that an error occurs
                _eventAggregator.Publish(
                    new WorkflowProcessInformationEvent(_localizationService.GetStringByKey("FwErrorOccuredCancelReworkHintText"),
                        PridanexWorkFlowStepNotificationType.Error));
            }

            _eventAggregator.Publish(new UpdateErrorListEvent());
        }

        private void HandleErrorOutsideWorkflow()
        {
            //If we are in outside workflow, we should display the error message dialog for fatal errors.
            HandleSpecialErrors();
            // Only FatalError shows a dialog; lower severities outside a workflow are re-rated and
            // recounted without a list update event.
            if (MaxSeverity == PridanexErrorSeverity.FatalError)
            {
                var fatalErrors = ErrorsToShow.Where(e => e.ErrorSeverity == PridanexErrorSeverity.FatalError && e.IsActive)
                    .ToList();
                if (fatalErrors.Count == 0)
                    return;
                // The most recent active fatal entry by occurred time supplies the message; MaxBy
                // can return several entries on a tie, and First takes one of them. The dialog is
                // shown again on every OutsideWorkflow assignment while a fatal error stays
                // active.
                var max = fatalErrors.MaxBy(a => a.ErrorOccuredTime).First();
                // The dialog text is the localized prefix followed directly by the entry's
                // message.
                var errorMessageContent = _localizationService.GetStringByKey("FatalErrorMessageKey") + max.ErrorMessage;
                _dialogService.ShowErrorDialog(_localizationService.GetStringByKey("FatalErrorTitleKey"), errorMessageContent);
            }
        }

        private async Task HandleInactiveErrorAsync(IPridanexErrorLogEntity errorlog)
        {
            try
            {
                //  If there are some error which occures before the the current device is connected and selected.
                //  the max severity of those error can not be updated, because the statue of current device is already 
                //  in disconnnected status and of course the maxServerity of error can not be updated
                //  as workaround, update the last most possible error when the device is in Erroe status.
                IPridanexErrorLogEntity error;
                // The counterpart is a shown entry with the same number and source but the
                // opposite active flag, so an inactive report looks for the active one. When every
                // entry has an occurred time, entries are ordered newest first and DistinctBy
                // keeps the first of each key, so the newest match wins.
                if (!ErrorsToShow.Any(e => e.ErrorOccuredTime == null))
                {
                    error = ErrorsToShow.OrderByDescending(e => e.ErrorOccuredTime)
                        .DistinctBy(e1 =>
                            new { e1.Error, e1.IsActive, e1.ErrorSource })
                        .FirstOrDefault(e2 =>
                            e2.Error == errorlog.Error && e2.IsActive != errorlog.IsActive &&
                            e2.ErrorSource == errorlog.ErrorSource);
                }
                else
                {
                    // Otherwise entries with an occurred time are searched newest first, and only
                    // when none matches is the first untimed match taken.
                    error = ErrorsToShow.Where(e => e.ErrorOccuredTime != null)
                            .OrderByDescending(e => e.ErrorOccuredTime)
                            .DistinctBy(e1 =>
                                new { e1.Error, e1.IsActive, e1.ErrorSource })
                            .FirstOrDefault(e2 =>
                                e2.Error == errorlog.Error && e2.IsActive != errorlog.IsActive &&
                                e2.ErrorSource == errorlog.ErrorSource) ??
                        ErrorsToShow.Where(e => e.ErrorOccuredTime == null)
                            .DistinctBy(e => new { e.Error, e.IsActive, e.ErrorSource }).FirstOrDefault(e1 =>
                            e1.Error == errorlog.Error && e1.IsActive != errorlog.IsActive &&
                            e1.ErrorSource == errorlog.ErrorSource);
                }
                if (error == null)
                {
                    // Without a counterpart the report is dropped: nothing is changed, saved or
                    // recounted.
                    return;
                }

                error.IsActive = errorlog.IsActive;
                error.ErrorDisappearedTime = errorlog.ErrorDisappearedTime;
                var errors = ErrorsToShow.ToList();
                for (int i = 0; i < errors.Count; i++)
                {
                    // In the copied list, the first entry with the same ID or the same number,
                    // from any source, gets the new state and a FwErrorDisappearEvent; only one
                    // entry is updated even if several match. ConcurrentBag gives no fixed order,
                    // so which match is first is not fixed.
                    if (errors[i].ID == error.ID || errors[i].Error == error.Error)
                    {
                        errors[i].IsActive = errorlog.IsActive;
                        errors[i].ErrorDisappearedTime = errorlog.ErrorDisappearedTime;
                        //  Publish an error disappared event
                        _eventAggregator?.Publish(new FwErrorDisappearEvent(errors[i]));
                        break;
                    }
                }
                ErrorsToShow = new ConcurrentBag<IPridanexErrorLogEntity>(errors);
                // The counterpart is saved before Updates, so a failing save skips the recount;
                // the exception is caught and logged below.
                await SaveCurrentError2DbAsync(error).ConfigureAwait(false);
                Updates();
            }
            catch (InvalidOperationException invalidoperationException)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"InvalidOperationException occurs in PridanexErrorManager.", invalidoperationException);
                }
            }
            catch (Exception exp)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($"Exception occurs in PridanexErrorManager.", exp);
                }
            }
        }

        private void HandleSpecialErrors()
        {
            // Sensor re-rating runs before device-hot re-rating, and Updates runs last so
            // MaxSeverity and Count reflect both.
            TcErrorHandling();
            DeviceHotErrorHandling();
            Updates();
        }

        /// <summary>
        /// A status other than these three changes nothing.
        /// </summary>
        private void HandleStatusChanged()
        {
            if (TracedApplicationStatus == TraceApplicationStatus.OutsideWorkflow)
            {
                HandleErrorOutsideWorkflow();
            }
            else if (TracedApplicationStatus == TraceApplicationStatus.StartWorkflow)
            {
                HandleErrorByStartWorkflow();
            }
            else if (TracedApplicationStatus == TraceApplicationStatus.InsideWorkflow)
            {
                HandleErrorInsiderWorkflow();
            }
        }

        /// <summary> 
        /// distinct the firmwareerrors which theoretically aren't errors
        /// </summary>
        /// <param name="errorNumber"></param>
        /// <param name="errorSource"></param>
        /// <param name="isActive"></param>
        /// <returns></returns>
        private bool IsNotError(PridanexFwErrorNumber errorNumber, PridanexErrorSourceType errorSource, bool isActive)
        {
            // Decides which reports are ignored entirely. The startup and communication errors are
            // ignored only from the control board and bottom heater sources; from other
            // sources they count. The number -1 never counts.
            if (errorSource == PridanexErrorSourceType.ControlBoard
                || errorSource == PridanexErrorSourceType.BottomHeater)
            {
                if (errorNumber == PridanexFwErrorNumber.StartupErrorIncorrectNumberOfBoardsDetected
                    || errorNumber == PridanexFwErrorNumber.StartupErrorIncorrectNumberOfPowerBoardsDetected
                    || errorNumber == PridanexFwErrorNumber.StartupErrorIncorrectNumberOfHeatingHeadBoardsDetected
                    || errorNumber == PridanexFwErrorNumber.StartupErrorIncorrectNumberOfBottomHeaterBoardsDetected
                    || errorNumber == PridanexFwErrorNumber.StartupErrorIncorrectTypeOfBoardsDetected
                    || errorNumber == PridanexFwErrorNumber.StartupErrorNoSystemBoardFoundAtAll
                    || errorNumber == PridanexFwErrorNumber.CommunicationToPowerBoardLost
                    || errorNumber == PridanexFwErrorNumber.CommunicationToHeatingHeadLost
                    || errorNumber == PridanexFwErrorNumber.CommunicationToBottomHeaterLost
                    || errorNumber == PridanexFwErrorNumber.OperationModeCannotBeSet
                    || errorNumber == PridanexFwErrorNumber.SystemModeCannotBeSet
                    || errorNumber == PridanexFwErrorNumber.HeaterModeCannotBeSet)
                    return true;
            }
            if ((int)errorNumber == -1)
                return true;
            if (errorNumber == PridanexFwErrorNumber.BoardInterLockCounterTooHigh)
            {
                // An inactive interlock report always counts, so its clearing is still processed.
                // An active one is ignored while the force sensor level is Hard.
                if (!isActive) return false;
                // The manager is resolved from the container on first need. If resolution fails it
                // stays null, the next call tries again, and the null-conditional check lets the
                // error count.
                if (_systemBoardControlManager == null)
                    ResolveSysteBoardControlManager();
                if (_systemBoardControlManager?.SystemBoardState.ForceSensorLevel == ForceSensorState.Hard)
                {
                    return true;
                }
            }
            else if (errorNumber == PridanexFwErrorNumber.AutoWaitHeatersNotReadyError)
            {
                // AutoWaitHeatersNotReadyError is ignored under Inactive, whether active or not.
                if (_systemBoardControlManager == null)
                    ResolveSysteBoardControlManager();
                if (_systemBoardControlManager?.SystemBoardState.ForceSensorLevel == ForceSensorState.Inactive)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Process new active error information
        /// </summary>
        /// <param name="error">new error</param>
        private async Task ProcessActiveErrorInfoAsync(IPridanexErrorLogEntity error)
        {
            // Severity and message are set before the entry is announced, so listeners receive a
            // rated entry.
            error = Assign(error);
            if (error.Error == PridanexFwErrorNumber.GradientError)
            {
                // A gradient error is still announced and shown, but as inactive it never raises
                // MaxSeverity and counts only while unconfirmed.
                error.IsActive = false;
                error.ErrorDisappearedTime = DateTime.Now;
            }
            DeliverActiveError(error);
            ErrorsToShow.Add(error);
            Updates();
            // Only this entry is saved, inserted and then committed with SaveAsync.
            await SaveCurrentError2DbAsync(error).ConfigureAwait(false);
        }

        /// <summary>
        /// Closes stored active errors that a board's status snapshot reports as off; stored errors
        /// absent from the snapshot or reported as on keep their state.
        /// </summary>
        private void ProcessActiveErrorsInDB(List<FwErrorStatus> initSatus)
        {
            if (ActiveErrorsInDB == null || ActiveErrorsInDB.Count <= 0)
                return;
            for (var i = 0; i < ActiveErrorsInDB.Count; i++)
            {
                for (var j = 0; j < initSatus.Count; j++)
                {
                    // Example: a stored active entry from the control board whose number appears
                    // as off in the control board snapshot becomes inactive and confirmed, with a
                    // disappeared time of now.
                    if (initSatus[j].IsActive == false
                        && initSatus[j].ErrorNumber == ActiveErrorsInDB[i].Error
                        && initSatus[j].ErrorSource == ActiveErrorsInDB[i].ErrorSource)
                    {
                        ActiveErrorsInDB[i].IsActive = false;
                        ActiveErrorsInDB[i].ErrorDisappearedTime = DateTime.Now;
                        ActiveErrorsInDB[i].IsConfirmed = true;
                    }
                }
            }
        }

        private async Task ProcessInactiveErrorInfoAsync(IPridanexErrorLogEntity error)
        {
            await HandleInactiveErrorAsync(error).ConfigureAwait(false);
        }

        private void ResolveSysteBoardControlManager()
        {
            try
            {
                // A failed resolution is logged as a warning and leaves the field null, so the
                // force sensor checks in IsNotError are skipped.
                _systemBoardControlManager = _container.Resolve<IPridanexSystemBoardControlManager>();
            }
            catch (ResolutionFailedException resolutionFailedException)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn($@"ResolutionFailedException in {nameof(ResolveSysteBoardControlManager)} of {nameof(PridanexErrorInfoManager)}.", resolutionFailedException);
                }
            }
        }

        private async Task SaveCurrentError2DbAsync(IPridanexErrorLogEntity error)
        {
            // The single entry is inserted and then committed with its own SaveAsync call.
            await _errorLogRepository.InsertErrorLogAsync(error).ConfigureAwait(false);
            await _errorLogRepository.SaveAsync().ConfigureAwait(false);
        }

        private async Task SaveErrorsAsync(List<IPridanexErrorLogEntity> errorlist)
        {
            // Same as the single-entry save, but the whole list is inserted before one SaveAsync
            // call.
            await _errorLogRepository.InsertErrorLogsAsync(errorlist).ConfigureAwait(false);
            await _errorLogRepository.SaveAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Re-rates sensor errors for the current ControlSensor. The controlling sensor's active
        /// errors become Error, and other sensors' errors become Warning whether active
        /// or not. The controlling sensor's inactive errors keep their severity. A null
        /// ControlSensor changes nothing.
        /// </summary>
        private void TcErrorHandling()
        {
            var errors = ErrorsToShow.ToList();
            if (ControlSensor == PridanexSensorType.TcBoardSensor)
            {
                for (var i = 0; i < errors.Count; i++)
                {
                    var error = errors[i];
                    if (error.Error == PridanexFwErrorNumber.TcBoardSensorErrorInActualTemperatureValue
                        || error.Error == PridanexFwErrorNumber.TcBoardSensorErrorIsOutOfAbsoluteRange
                        || error.Error == PridanexFwErrorNumber.TcBoardSensorErrorSuddenChange)
                    {
                        if (error.IsActive)
                            errors[i].ErrorSeverity = PridanexErrorSeverity.Error;
                    }
                    if (error.Error == PridanexFwErrorNumber.OutputSensorErrorSuddenChange
                        || error.Error == PridanexFwErrorNumber.OutputSensorErrorInActualTemperatureValue
                        || error.Error == PridanexFwErrorNumber.OutputSensorErrorIsOutOfAbsoluteRange
                        || error.Error == PridanexFwErrorNumber.ExtSensorErrorInActualTemperatureValue
                        || error.Error == PridanexFwErrorNumber.ExtSensorErrorIsOutOfAbsoluteRange
                        || error.Error == PridanexFwErrorNumber.ExtSensorErrorSuddenChange)
                    {
                        errors[i].ErrorSeverity = PridanexErrorSeverity.Warning;
                    }
                }
            }
            else if (ControlSensor == PridanexSensorType.Output)
            {
                for (var i = 0; i < errors.Count; i++)
                {
                    var error = errors[i];
                    if (error.Error == PridanexFwErrorNumber.OutputSensorErrorSuddenChange
                        || error.Error == PridanexFwErrorNumber.OutputSensorErrorInActualTemperatureValue
                        || error.Error == PridanexFwErrorNumber.OutputSensorErrorIsOutOfAbsoluteRange)
                    {
                        if (error.IsActive)
                            errors[i].ErrorSeverity = PridanexErrorSeverity.Error;
                    }
                    if (error.Error == PridanexFwErrorNumber.TcBoardSensorErrorInActualTemperatureValue
                        || error.Error == PridanexFwErrorNumber.TcBoardSensorErrorIsOutOfAbsoluteRange
                        || error.Error == PridanexFwErrorNumber.TcBoardSensorErrorSuddenChange
                        || error.Error == PridanexFwErrorNumber.ExtSensorErrorInActualTemperatureValue
                        || error.Error == PridanexFwErrorNumber.ExtSensorErrorIsOutOfAbsoluteRange
                        || error.Error == PridanexFwErrorNumber.ExtSensorErrorSuddenChange)
                    {
                        errors[i].ErrorSeverity = PridanexErrorSeverity.Warning;
                    }
                }
            }
            else if (ControlSensor == PridanexSensorType.Extern)
            {
                for (var i = 0; i < errors.Count; i++)
                {
                    var error = errors[i];
                    if (error.Error == PridanexFwErrorNumber.ExtSensorErrorInActualTemperatureValue
                        || error.Error == PridanexFwErrorNumber.ExtSensorErrorIsOutOfAbsoluteRange
                        || error.Error == PridanexFwErrorNumber.ExtSensorErrorSuddenChange)
                    {
                        if (error.IsActive)
                            errors[i].ErrorSeverity = PridanexErrorSeverity.Error;
                    }
                    if (error.Error == PridanexFwErrorNumber.TcBoardSensorErrorInActualTemperatureValue
                        || error.Error == PridanexFwErrorNumber.TcBoardSensorErrorIsOutOfAbsoluteRange
                        || error.Error == PridanexFwErrorNumber.TcBoardSensorErrorSuddenChange
                        || error.Error == PridanexFwErrorNumber.OutputSensorErrorSuddenChange
                        || error.Error == PridanexFwErrorNumber.OutputSensorErrorInActualTemperatureValue
                        || error.Error == PridanexFwErrorNumber.OutputSensorErrorIsOutOfAbsoluteRange)
                    {
                        errors[i].ErrorSeverity = PridanexErrorSeverity.Warning;
                    }
                }
            }
            else if (ControlSensor == PridanexSensorType.None)
            {
                for (var i = 0; i < errors.Count; i++)
                {
                    var error = errors[i];
                    if (error.Error == PridanexFwErrorNumber.TcBoardSensorErrorInActualTemperatureValue
                        || error.Error == PridanexFwErrorNumber.TcBoardSensorErrorIsOutOfAbsoluteRange
                        || error.Error == PridanexFwErrorNumber.TcBoardSensorErrorSuddenChange
                        || error.Error == PridanexFwErrorNumber.OutputSensorErrorSuddenChange
                        || error.Error == PridanexFwErrorNumber.OutputSensorErrorInActualTemperatureValue
                        || error.Error == PridanexFwErrorNumber.OutputSensorErrorIsOutOfAbsoluteRange
                        || error.Error == PridanexFwErrorNumber.ExtSensorErrorInActualTemperatureValue
                        || error.Error == PridanexFwErrorNumber.ExtSensorErrorIsOutOfAbsoluteRange
                        || error.Error == PridanexFwErrorNumber.ExtSensorErrorSuddenChange)
                    {
                        errors[i].ErrorSeverity = PridanexErrorSeverity.Warning;
                    }
                }
            }
            // The rebuilt bag replaces ErrorsToShow before DeviceHotErrorHandling copies it again.
            ErrorsToShow = new ConcurrentBag<IPridanexErrorLogEntity>(errors);
        }

        /// <summary>
        /// Example: A is active at Error, B is inactive and unconfirmed at Uncertain, C
        /// is active at Warning. MaxSeverity is the larger of A's and C's severities, since
        /// only active entries count. Count is 2 (A and B), because Warning entries are never
        /// counted. When every entry is inactive, MaxSeverity drops to Information and only
        /// unconfirmed entries are counted.
        /// </summary>
        private void Updates()
        {
            // An empty list, or one where every entry is confirmed whether active or not, resets
            // both values.
            if (ErrorsToShow.Count <= 0 || ErrorsToShow.All(e => e.IsConfirmed))
            {
                MaxSeverity = PridanexErrorSeverity.Information;
                Count = 0;
            }
            else if (ErrorsToShow.All(e => e.IsActive == false))
            {
                MaxSeverity = PridanexErrorSeverity.Information;
                // All entries are inactive here, so severity falls to Information and only
                // unconfirmed, non-Warning entries are counted.
                Count = ErrorsToShow.Where(e => e.ErrorSeverity != PridanexErrorSeverity.Warning)
                    .Count(e => !e.IsConfirmed);
            }
            else
            {
                // This branch holds at least one active entry, so Max always has an element to
                // work on.
                MaxSeverity = ErrorsToShow.Where(err => err.IsActive).Select(e => e.ErrorSeverity).Max();
                // Active entries count whether confirmed or not; inactive ones count only until
                // confirmed.
                Count = ErrorsToShow.Where(e => e.ErrorSeverity != PridanexErrorSeverity.Warning)
                    .Count(e => e.IsActive || !e.IsConfirmed);
            }
        }
    }
}
