namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Collections.Generic;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a set motor vision box position message
    /// </summary>
    public sealed class SetMotorVisionBoxPositionMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetMotorVisionBoxPositionMessage"/> class.
        /// </summary>
        /// <param name="heatingHeadPos">The heating head position.</param>
        /// <param name="pipettePos">The pipette position.</param>
        public SetMotorVisionBoxPositionMessage(int heatingHeadPos, int pipettePos)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            this.HeatingHeadPos = heatingHeadPos;
            this.PipettePos = pipettePos;
            // This is the lowest of the three motor position registers, 10 below the null position
            // register.
            this.RegisterAddress = 50176;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetMotorVisionBoxPositionMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SetMotorVisionBoxPositionMessage(byte[] data)
            : base(data)
        {
            // Neither position is read back. Both stay 0 on instances built from bytes.
            this.Deserailize(data);
        }

        #region Properties

        /// <summary>
        /// Gets the heating head position.
        /// </summary>
        /// <value>
        /// The heating head position.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public int HeatingHeadPos { get; }

        /// <summary>
        /// Gets the pipette position.
        /// </summary>
        /// <value>
        /// The pipette position.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public int PipettePos { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            var serializationList = new List<byte>();
            // Same eight-byte layout as the null and tray messages: heating head first, then
            // pipette, each in host byte order.
            serializationList.AddRange(BitConverter.GetBytes(this.HeatingHeadPos));
            serializationList.AddRange(BitConverter.GetBytes(this.PipettePos));

            this.Payload = serializationList;
        }

        #endregion
    }
}
