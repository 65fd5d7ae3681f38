using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    /// <summary>
    /// Defines system related board control routines.
    /// </summary>
    public interface IPridanexSystemBoardControlManager : IDisposable
    {
        /// <summary>
        /// Gets the fume extraction treashold valuer read by reader if heating head is in idle mode.
        /// </summary>
        int FumeExctractionThreshold { get; }

        /// <summary>
        /// Has a public setter, so any caller can raise or clear this flag.
        /// </summary>
        bool UpdateInProgress { get; set; }

        /// <summary>
        /// Gets the system board state container holding currently available board informations.
        /// </summary>
        IPridanexSystemBoardState SystemBoardState { get; }

        /// <summary>
        /// Registers for board state informations.
        /// </summary>
        /// <param name="eventType">Event type of state information to get subscribed for.</param>
        /// <param name="callback">Callback routine called in case of event reporting.</param>
        /// <param name="register">True if want to subscribe for state, false for unsubscribe.</param>
        /// <returns>False in case of error, otherwise true.</returns>
        Task<bool> RegisterStateEventAsync(Type eventType, Action<object> callback, bool register);

        #region Methods

        Task<bool> ActivateFumeExtractionAsync(bool on);

        Task<bool> ChangeButtonLedStateAsync(PridanexButtonLedType led, bool isEnabled);

        Task<bool> DeactivateDeviceErrorHandlingAsync();

        Task<Tuple<string, string>> GetBoardVersionsAsync(HR550BoardTypes board);

        /// <summary>
        /// Device mode is a raw byte here and in SetDeviceModeAsync; no enum names its values.
        /// </summary>
        Task<byte> GetDeviceModeAsync(HR550BoardTypes updateTarget);

        Task<Tuple<int, int, int, int, int, int>> GetMotorPositionsAsync(int trys = 0);

        Task<bool> InitSystemControlBoardAsync();

        /// <summary>
        /// test command no known meaning (8/2014)
        /// </summary>
        /// <param name="teleX">TeleX</param>
        /// <param name="teleY">TeleY</param>
        /// <param name="wideX">WideX</param>
        /// <param name="wideY">WideY</param>
        Task PersistPixelShiftValuesOnDeviceAsync(float teleX, float teleY, float wideX, float wideY);

        /// <summary>
        /// test command no known meaning (8/2014)
        /// </summary>
        Task<Tuple<float, float, float, float>> ReadPixelShiftValuesFromDeviceAsync();

        Task<bool> ResetDeviceAsync(HR550BoardTypes device);

        Task<bool> SetCoolerAsync(bool on);

        Task<bool> SetDeviceModeAsync(HR550BoardTypes device, byte mode);

        Task<bool> SetForceSensorAsync(bool on);

        Task<bool> SetForcesensorHardAsync();

        Task<bool> SetForcesensorSensitiveAsync();

        Task<bool> SetLaserAsync(bool on);

        Task<bool> SetStandbyAsync(bool on);

        /// <summary>
        /// Three values per axis in PridanexMotorPositions order (null, tray, vision box): heating
        /// head first, then pipette.
        /// </summary>
        Task<bool> SetMotorPositionsAsync(int hhNullPos, int hhTrayPos, int hhVisionBoxPos, int pipNullPos, int pipTrayPos, int pipVisionBoxPos);

        /// <summary>
        /// A bare on/off call uses brightness 100.
        /// </summary>
        Task<bool> SetRpcCameraLampAsync(bool on, int brightness = 100);

        Task<bool> SetVacuumAsync(bool state);

        Task<bool> SetValveAsync(bool state);

        /// <summary>
        /// With the defaults, both LEDs light at brightness 100.
        /// </summary>
        Task<bool> SetVisionBoxLedAsync(bool greenLedOn = true, bool redLedOn = true, int brightnessGreen = 100, int brightnessRed = 100);

        Task<bool> StartSolderAsync();

        Task<bool> StopSolderAsync();

        /// <summary>
        /// These waits take an optional token, and the default token never cancels, so a wait
        /// called without one cannot be cancelled.
        /// </summary>
        Task WaitForLeftTrayInActivePositionAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task WaitForObjectLensChangedAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task WaitForRightTrayInActivePositionAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task WaitForTrayTableInCenterPositionAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task WaitForTrayUnderPipetteAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task WaitForVisionBoxInActivePositionAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task WaitForVisionBoxInStandbyPositionAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task WaitForVisionBoxIsActiveAndTrayInCenterPositionAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Writes data at the given offset and returns a ushort rather than a bool.
        /// </summary>
        Task<ushort> WriteFirmwareAsync(HR550BoardTypes updateTarget, ushort offset, byte[] data);

        /// <summary>
        /// isDesoldering selects which direction the profile is written for.
        /// </summary>
        Task<bool> WriteProfileToSystemBoardAsync(IPridanexProfileEntity profile, bool isDesoldering);

        Task SetGradientErrorActiveStatusAsync();

        /// <summary>
        /// Offsets go in the order TC1, TC2, TC3, then IRS, while PridanexSensorType puts IRS first
        /// at 0.
        /// </summary>
        Task SetSensorTemperatureOffsetAsync(double tc1Offset, double tc2Offset, double tc3Offset, double irsOffset);

        Task<Tuple<double, double, double, double>> GetSensorTemperatureOffsetAsync();

        #endregion Methods
    }
}
