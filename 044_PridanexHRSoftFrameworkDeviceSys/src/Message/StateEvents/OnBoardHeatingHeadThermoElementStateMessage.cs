using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    /// <summary>
    /// Reads the on-board thermo element of SatelliteHeatingHeadBoard; the register, length,
    /// interval and temperature conversion all come from the base class.
    /// </summary>
    public sealed class OnBoardHeatingHeadThermoElementStateMessage : OnBoardThermoElementBaseStateEventMessage
    {
        #region Public Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="OnBoardHeatingHeadThermoElementStateMessage" /> class.
        /// </summary>
        /// <param name="enable">
        ///     if set to <c>true</c> [enable].
        /// </param>
        public OnBoardHeatingHeadThermoElementStateMessage(bool enable)
            : base(enable, CommunicationComponent.SatelliteHeatingHeadBoard)
        {
        }

        public OnBoardHeatingHeadThermoElementStateMessage(byte[] data)
            : base(data)
        {
        }

        #endregion Public Constructors
    }
}
