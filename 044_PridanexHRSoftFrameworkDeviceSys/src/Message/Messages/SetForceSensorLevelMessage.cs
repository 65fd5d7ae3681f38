namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;

    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This class decapsulates a set force sensor level message
    /// </summary>
    public sealed class SetForceSensorLevelMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetForceSensorLevelMessage"/> class.
        /// </summary>
        /// <param name="level">The level.</param>
        public SetForceSensorLevelMessage(int level)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            this.Level = level;
            // The register is fixed. Only the payload varies.
            this.RegisterAddress = 19317;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetForceSensorLevelMessage" /> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SetForceSensorLevelMessage(byte[] data)
            : base(data)
        {
            // Level is not read back and stays 0 on instances built from bytes.
            this.Deserailize(data);
        }

        #region Properties

        /// <summary>
        /// Gets the level.
        /// </summary>
        /// <value>
        /// The level.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public int Level { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            // Four bytes in host byte order, the same encoding as offset and hysteresis.
            this.Payload = BitConverter.GetBytes(this.Level);
        }

        #endregion
    }
}
