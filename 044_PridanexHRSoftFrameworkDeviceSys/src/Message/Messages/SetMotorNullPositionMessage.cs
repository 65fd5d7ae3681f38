namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Collections.Generic;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a set motor null position message
    /// </summary>
    public sealed class SetMotorNullPositionMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetMotorNullPositionMessage"/> class.
        /// </summary>
        /// <param name="heatingHeadNullPos">The heating head null position.</param>
        /// <param name="pipetteNullPos">The pipette null position.</param>
        public SetMotorNullPositionMessage(int heatingHeadNullPos, int pipetteNullPos)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            this.HeatingHeadNullPos = heatingHeadNullPos;
            this.PipetteNullPos = pipetteNullPos;
            // Vision box, null and tray positions use registers 50176, 50186 and 50196, which are
            // 10 apart.
            this.RegisterAddress = 50186;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetMotorNullPositionMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SetMotorNullPositionMessage(byte[] data)
            : base(data)
        {
            // Neither position is read back. Both stay 0 on instances built from bytes.
            this.Deserailize(data);
        }

        #region Properties

        /// <summary>
        /// Gets the heating head null position.
        /// </summary>
        /// <value>
        /// The heating head null position.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public int HeatingHeadNullPos { get; }

        /// <summary>
        /// Gets the pipette null position.
        /// </summary>
        /// <value>
        /// The pipette null position.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public int PipetteNullPos { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            var serializationList = new List<byte>();
            // Eight bytes, heating head first then pipette, each in host byte order. For example,
            // 1000 and 2000 give E8 03 00 00 D0 07 00 00.
            serializationList.AddRange(BitConverter.GetBytes(this.HeatingHeadNullPos));
            serializationList.AddRange(BitConverter.GetBytes(this.PipetteNullPos));

            this.Payload = serializationList;
        }

        #endregion
    }
}
