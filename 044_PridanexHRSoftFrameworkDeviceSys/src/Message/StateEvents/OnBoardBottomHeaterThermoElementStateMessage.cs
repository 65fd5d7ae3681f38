using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    /// <summary>
    /// Reads the on-board thermo element of SatelliteBottomHeaterBoard; the register, length,
    /// interval and temperature conversion all come from the base class.
    /// </summary>
    public sealed class OnBoardBottomHeaterThermoElementStateMessage : OnBoardThermoElementBaseStateEventMessage
    {
        #region Public Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="OnBoardBottomHeaterThermoElementStateMessage" /> class.
        /// </summary>
        /// <param name="enable">
        ///     if set to <c>true</c> [enable].
        /// </param>
        public OnBoardBottomHeaterThermoElementStateMessage(bool enable)
            : base(enable, CommunicationComponent.SatelliteBottomHeaterBoard)
        {
        }

        public OnBoardBottomHeaterThermoElementStateMessage(byte[] data)
            : base(data)
        {
        }

        #endregion Public Constructors
    }
}
