namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    using System;
    using System.Collections.Generic;

    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
    using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

    /// <summary>
    /// This message class represents a set heater configuration message
    /// </summary>
    public sealed class SetHeaterConfigurationMessage : BaseSystemControlDataMessage
    {
        #region Fields

        /// <summary>
        /// The heater configuration size
        /// </summary>
        private const int HeaterConfigSize = 32;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SetHeaterConfigurationMessage"/> class.
        /// </summary>
        /// <param name="heaterConfig">The heater configuration.</param>
        /// <param name="heaterConfigZone">The heater configuration zone.</param>
        /// <exception cref="ArgumentNullException">heaterConfig - Heater configuration can't be null!</exception>
        public SetHeaterConfigurationMessage(IPridanexHeaterConfigEntity heaterConfig, int heaterConfigZone)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            // Both properties are assigned before the null check, but the constructor throws
            // before RegisterAddress is set.
            this.HeaterConfig = heaterConfig;
            this.HeaterConfigZone = heaterConfigZone;

            if (this.HeaterConfig == null)
            {
                throw new ArgumentNullException(nameof(heaterConfig), "Heater configuration can't be null!");
            }

            // Each zone spans 32 register units, so zone 2 gives 19520 + 64 = 19584. The ushort
            // cast wraps silently for out-of-range or negative zones.
            this.RegisterAddress = (ushort)(19520 + (heaterConfigZone * SetHeaterConfigurationMessage.HeaterConfigSize));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetHeaterConfigurationMessage"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SetHeaterConfigurationMessage(byte[] data)
            : base(data)
        {
            this.Deserailize(data);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the heater configuration.
        /// </summary>
        /// <value>
        /// The heater configuration.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public IPridanexHeaterConfigEntity HeaterConfig { get; }

        /// <summary>
        /// Gets the heater configuration zone.
        /// </summary>
        /// <value>
        /// The heater configuration zone.
        /// </value>
        // ReSharper disable once ConvertToAutoProperty
        public int HeaterConfigZone { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes the payload.
        /// </summary>
        protected override void SerializePayload()
        {
            base.SerializePayload();

            var serializationList = new List<byte>();
            // Each heater gets its own bit, from bit 0 (bottom zone 1) to bit 6 (pipette heating).
            // Bit 7 is never set. Because the bits are distinct, the additions act as OR: bottom
            // zones 1 and 2 with hot air give 1 + 2 + 32 = 35.
            byte heaterActivation = 0;
            heaterActivation += this.HeaterConfig.BottomZone1Enabled ? (byte)1 : (byte)0;
            heaterActivation += this.HeaterConfig.BottomZone2Enabled ? (byte)2 : (byte)0;
            heaterActivation += this.HeaterConfig.BottomZone3Enabled ? (byte)4 : (byte)0;
            heaterActivation += this.HeaterConfig.TopOuterZoneEnabled ? (byte)8 : (byte)0;
            heaterActivation += this.HeaterConfig.TopInnerZoneEnabled ? (byte)16 : (byte)0;
            heaterActivation += this.HeaterConfig.HotAirEnabled ? (byte)32 : (byte)0;
            heaterActivation += this.HeaterConfig.PipetteHeatingEnabled ? (byte)64 : (byte)0;

            // This byte is always sent as 0.
            byte vacuumActivation = 0;

            // The nine bytes go in a fixed wire order: fan, fan 2, heater balance, activation, the
            // three boost zones, vacuum and contact offset. Reordering these calls changes the
            // meaning of every byte after the change.
            serializationList.Add(this.HeaterConfig.Fan);
            // Fan 2 gets the complement of the balance, so a balance of 30 sends 70. A balance
            // above 100 makes the value negative, and Convert.ToByte then throws
            // OverflowException.
            serializationList.Add(Convert.ToByte(100 - this.HeaterConfig.IR2FanBalance)); // Fan 2
            serializationList.Add(this.HeaterConfig.HeaterBalance);
            serializationList.Add(heaterActivation);
            // Unlike Convert.ToByte, these casts do not range-check in the default unchecked
            // context.
            serializationList.Add((byte)this.HeaterConfig.BottomBoostZone1); // Boost 1 Zone
            serializationList.Add((byte)this.HeaterConfig.BottomBoostZone2); // Boost 2 Zone
            serializationList.Add((byte)this.HeaterConfig.BottomBoostZone3); // Boost 3 Zone
            serializationList.Add(vacuumActivation);
            serializationList.Add((byte)this.HeaterConfig.ContactOffset);

            this.Payload = serializationList;
        }

        #endregion
    }
}
