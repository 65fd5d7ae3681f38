/*
 * Contract for the error information manager, with property change notification. It receives
 * firmware and application errors with their number, id, active flag, time and source, and it
 * records per-board history and init status. It accepts board UUIDs, the device serial number and
 * gradient error counters. Errors to show are held in a concurrent bag, with a settable count and
 * maximum severity.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading.Tasks;
    using Entities;
    using Enums;
    using System.Collections.Generic;
    using System.ComponentModel;

    public interface IPridanexErrorInfoManager:INotifyPropertyChanged
    {
        ConcurrentBag<IPridanexErrorLogEntity> ErrorsToShow { get; set; }

        PridanexSensorType? ControlSensor { get; set; }

        int Count { get; set; }

        /// <summary>
        /// PridanexErrorSeverity rises from Information (0) to FatalError (5), so a maximum
        /// compares by numeric value.
        /// </summary>
        PridanexErrorSeverity MaxSeverity { get; set; }

        TraceApplicationStatus TracedApplicationStatus { get; set; }

        void SetBoardUuid(HR550BoardTypes board, Guid uuid);

        void SetDeviceSerialNumber(string serialNumber);

        void ReceiveNewGradientErrorCounterValue(int counterValue);

        Task GetDeviceErrorsInitStatusAsync(List<bool> initErrorStatus,
           HR550BoardTypes boardType = HR550BoardTypes.ControlBoard);


        /// <summary>
        /// When omitted, the board type defaults to ControlBoard, as it does in
        /// GetDeviceErrorsInitStatusAsync.
        /// </summary>
        Task SetHistoryErrorAsync(
            PridanexFwErrorNumber errorNumber,
            int errorIntId,
            bool isActive,
            HR550BoardTypes boardType = HR550BoardTypes.ControlBoard);

        Task ReceiveNewErrorAsync(
            PridanexFwErrorNumber errorNumber,
            int errorIntId,
            bool currentErrorActive,
            DateTime errorOccuredtime,
            PridanexErrorSourceType errorSource,
            object parameter = null);
    }
}
