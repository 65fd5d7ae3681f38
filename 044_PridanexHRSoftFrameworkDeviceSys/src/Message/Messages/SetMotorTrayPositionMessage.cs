namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Collections.Generic;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a set motor tray position message
    /// </summary>
    public sealed class SetMotorTrayPositionMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetMotorTrayPositionMessage"/> class.
        /// </summary>
        /// <param name="heatingHeadTrayPos">The heating head tray position.</param>
        /// <param name="pipetteTrayPos">The pipette tray position.</param>
        public SetMotorTrayPositionMessage(int heatingHeadTrayPos, int pipetteTrayPos)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            this.HeatingHeadTrayPos = heatingHeadTrayPos;
            this.PipetteTrayPos = pipetteTrayPos;
            // This register lies 10 above the null position register 50186.
            this.RegisterAddress = 50196;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetMotorTrayPositionMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SetMotorTrayPositionMessage(byte[] data)
            : base(data)
        {
            // Neither position is read back. Both stay 0 on instances built from bytes.
            this.Deserailize(data);
        }

        #region Properties

        /// <summary>
        /// Gets the heating head tray position.
        /// </summary>
        /// <value>
        /// The heating head tray position.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public int HeatingHeadTrayPos { get; }

        /// <summary>
        /// Gets the pipette tray position.
        /// </summary>
        /// <value>
        /// The pipette tray position.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public int PipetteTrayPos { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            var serializationList = new List<byte>();
            // Eight bytes, heating head before pipette. For example, 5 and 6 give 05 00 00 00 06
            // 00 00 00 on a little-endian host.
            serializationList.AddRange(BitConverter.GetBytes(this.HeatingHeadTrayPos));
            serializationList.AddRange(BitConverter.GetBytes(this.PipetteTrayPos));

            this.Payload = serializationList;
        }

        #endregion
    }
}
