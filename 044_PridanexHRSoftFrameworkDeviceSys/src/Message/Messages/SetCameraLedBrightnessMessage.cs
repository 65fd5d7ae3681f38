using System;
using System.Collections.Generic;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    /// <summary>
    ///     This class provides a message object to send control board commands to set the camera LED brightness
    /// </summary>
    public sealed class SetCameraLedBrightnessMessage : BaseSystemControlDataMessage
    {
        /// <summary>
        /// This class provides a message object to send control board commands to set
        /// the camera LED brightness
        /// </summary>
        /// <param name="led">Camera LED ID</param>
        /// <param name="brightness">LED brightness in % (0-100)</param>
        public SetCameraLedBrightnessMessage(byte led, int brightness)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            // Both bounds are inclusive: 0 and 100 pass, while -1 or 101 throws. The byte[]
            // constructor does not check this.
            if (brightness < 0 || brightness > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(brightness),
                    $"Can't set brightness ('{brightness}'). The camera light brightness has to be between 0 - 100.");
            }

            Led = led;
            Brightness = brightness;
            RegisterAddress = 0x0300;
        }

        /// <summary>
        /// This constructor is called by the (un)serializer. Do not delete!!!
        /// </summary>
        public SetCameraLedBrightnessMessage(byte[] data) : base(data)
        {
            Deserailize(data);
        }

        public int Brightness { get; }

        public byte Led { get; }

        protected override void SerializePayload()
        {
            base.SerializePayload();

            // Five bytes: the LED ID, then Brightness as a 4-byte int in host byte order. For
            // example, LED 2 at 75% gives 02 4B 00 00 00.
            var payload = new List<byte>
            {
                // LED ID
                Led
            };
            // Brightness
            payload.AddRange(BitConverter.GetBytes(Brightness));
            Payload = payload;
        }
    }
}
