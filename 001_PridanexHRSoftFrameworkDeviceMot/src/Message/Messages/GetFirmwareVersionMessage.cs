/*
 * Queries the controller's firmware versions with ":fw_version" and splits the reply into two
 * Version values. The two values share major and minor and differ only in build. Both properties
 * start as new Version(), i.e. 0.0, and keep that value when the reply is empty or has an
 * unexpected shape.
 */
using System;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;
using Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.Messages
{
    public sealed class GetFirmwareVersionMessage : BaseMotionControlMessage
    {
        public Version MainControllerVersion { get; private set; } = new Version();
        public Version XmosVersion { get; private set; } = new Version();

        /// <summary>
        /// The caller picks no motor; the query is addressed with the number of MotorType.Nozzle.
        /// </summary>
        public GetFirmwareVersionMessage()
            : base(MotorType.Nozzle)
        {
            CommandType = ":fw_version";
            Content = CommandType;
        }

        public GetFirmwareVersionMessage(byte[] data)
            : base(data)
        {
            Deserialize(data);
        }

        protected override void Deserialize(byte[] data)
        {
            base.Deserialize(data);

            if (string.IsNullOrWhiteSpace(Content))
            {
                return;
            }

            // Every listed character acts as a separator and empty pieces are dropped, so
            // "HR550_v1.2r34x56" gives ["HR550","1","2","34","56"].
            var arr = Content.Split(new[] { "_", "v", ".", "r", "x", "+" }, StringSplitOptions.RemoveEmptyEntries);

            // Fewer than five pieces, or a first piece other than "HR550", leave both versions at
            // 0.0.
            if (arr.Length < 5 || arr[0] != "HR550")
            {
                return;
            }

            // Non-numeric pieces throw FormatException here.
            var major = Convert.ToInt32(arr[1]);
            var minor = Convert.ToInt32(arr[2]);
            var buildMainController = Convert.ToInt32(arr[3]);
            var buildXmos = Convert.ToInt32(arr[4]);

            MainControllerVersion = new Version(major, minor, buildMainController);
            XmosVersion = new Version(major, minor, buildXmos);
        }
    }
}
