namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Collections.Generic;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a force sensor active state change request
    /// </summary>
    public sealed class ForceSensorActiveStateMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ForceSensorActiveStateMessage"/> class.
        /// </summary>
        /// <param name="activateForceSensor">if set to <c>true</c> [activate force sensor].</param>
        public ForceSensorActiveStateMessage(bool activateForceSensor)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            this.ForceSensorActiveState = activateForceSensor;
            // This message and the gradient error reset are the only ones shown here that set
            // MessageKind to Command.
            this.MessageKind = MessageKind.Command;
            // The register is fixed. The requested state travels only in the payload.
            this.RegisterAddress = 19296;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ForceSensorActiveStateMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public ForceSensorActiveStateMessage(byte[] data)
            : base(data)
        {
            // There is no Deserailize override, so an instance built from bytes always reports
            // ForceSensorActiveState as false.
            this.Deserailize(data);
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this <see cref="ForceSensorActiveStateMessage"/> is state.
        /// </summary>
        /// <value>
        ///   <c>true</c> if state; otherwise, <c>false</c>.
        /// </value>
        private bool ForceSensorActiveState { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            // One byte: 1 activates the sensor, 0 deactivates it.
            this.Payload = new List<byte> { Convert.ToByte(this.ForceSensorActiveState) };
        }

        #endregion
    }
}
