/*
 * Requests a twelve-byte, on-change PWM state event from the control board and turns its 16-bit
 * channels into percentages. The channels cover the camera LED, the two vision box LEDs, the
 * heating head fan and the cooler. Three channels use a linear scale, and two go through a lookup
 * table that maps PWM values nonlinearly onto percent. The camera LED, green LED and fan power
 * setters also update matching Active flags, so for those three the power and flag agree after
 * decoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.StateEvents
{
    public sealed class PwmPowerStateEventMessage : BaseStateEventMessage
    {
        /// <summary>
        /// Backing fields for the powers whose setters also update an Active flag.
        /// </summary>
        private double _heatingHeadFanPower;
        private double _rpcCameraLedPower;
        private double _visionBoxGreenPower;
        #region Public Constructors

        public PwmPowerStateEventMessage(bool enable)
            : base(CommunicationComponent.ControlBoard, 12, StateEventMode.OnChange, 1000)
        {
            if (!enable)
                Mode = StateEventMode.Disabled;

            MessageKind = MessageKind.Command;
            RegisterAddress = 0x4240;
        }

        public PwmPowerStateEventMessage(byte[] data)
            : base(data)
        {
            Deserailize(data);
        }

        #endregion Public Constructors

        #region Public Properties

        public double CoolerPower { get; private set; }

        public double FanPowerHeatingHead
        {
            get { return _heatingHeadFanPower; }

            // Any positive value sets HeatingHeadFanActive; zero or a negative value clears it.
            private set
            {
                _heatingHeadFanPower = value;
                if (_heatingHeadFanPower > 0)
                    HeatingHeadFanActive = true;
                else
                    HeatingHeadFanActive = false;
            }
        }

        public bool HeatingHeadFanActive { get; private set; }

        public bool RpcCameraLedActive { get; private set; }

        public double RpcCameraLedPower
        {
            get { return _rpcCameraLedPower; }

            // Follows the same rule as the fan: above 0 means active, otherwise inactive.
            private set
            {
                _rpcCameraLedPower = value;
                if (_rpcCameraLedPower > 0)
                    RpcCameraLedActive = true;
                else
                    RpcCameraLedActive = false;
            }
        }

        public bool VisionBoxGreenLedActive { get; private set; }

        public double VisionBoxGreenPower
        {
            get { return _visionBoxGreenPower; }

            // Follows the same rule again for the green LED and its VisionBoxGreenLedActive flag.
            private set
            {
                _visionBoxGreenPower = value;
                if (_visionBoxGreenPower > 0)
                    VisionBoxGreenLedActive = true;
                else
                    VisionBoxGreenLedActive = false;
            }
        }

        public bool VisionBoxRedLedActive { get; private set; }

        public double VisionBoxRedPower { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override void Deserailize(byte[] data)
        {
            base.Deserailize(data);
            // The payload must be exactly twelve bytes, matching the length given to the base
            // constructor; otherwise nothing is decoded.
            if (PayloadLength != 12 || Payload == null)
                return;

            var payload = Payload.ToArray();

            // Channels sit at byte offsets 2, 4, 6, 8 and 10, and each is a signed 16-bit value in
            // the host's byte order; bytes 0 and 1 are not read.
            RpcCameraLedPower = CalculateValueToPercent(BitConverter.ToInt16(payload, 2));
            VisionBoxGreenPower = Pwm2PercentNonlinearConverter(BitConverter.ToInt16(payload, 4));
            VisionBoxRedPower = Pwm2PercentNonlinearConverter(BitConverter.ToInt16(payload, 6));
            FanPowerHeatingHead = CalculateValueToPercent(BitConverter.ToInt16(payload, 8));
            CoolerPower = CalculateValueToPercent(BitConverter.ToInt16(payload, 10));
        }

        private static int CalculateValueToPercent(short value)
        {
            // The short widens to int before multiplying, so 32767 * 100 does not overflow.
            // Integer division then gives 32767 -> 100 and 16384 -> 50. Values 0 to 327 give 0,
            // and negative inputs give negative percentages.
            return Convert.ToInt32((value*100)/32767);
        }

        private int Pwm2PercentNonlinearConverter(short value)
        {
            // The index of the chosen entry is returned as the percentage, so results run from 0
            // to 100 across the table's entries.
            var pwm2PercentConverter = new List<short>
            {
                0, 714, 809, 906, 1003, 1102, 1201, 1302, 1404, 1506, 1610, 1714, 1820, 1927, 2035, 2145, 2255, 2367,
                2480, 2594, 2710, 2827, 2945, 3065, 3186, 3309, 3433, 3559, 3686, 3815, 3946, 4078, 4213, 4349, 4487,
                4626, 4768, 4912, 5058, 5206, 5357, 5509, 5664, 5822, 5982, 6144, 6310, 6478, 6649, 6823, 7000, 7180,
                7363, 7550, 7741, 7935, 8133, 8335, 8541, 8752, 8967, 9187, 9411, 9641, 9877, 10117, 10364, 10618, 10877,
                11144, 11418, 11700, 11990, 12288, 12596, 12913, 13241, 13580, 13931, 14295, 14672, 15064, 15473, 15898,
                16343, 16808, 17296, 17809, 18349, 18921, 19527, 20173, 20863, 21604, 22404, 23274, 24227, 25281, 26459,
                27794, 29336
            };

            var absoluteDifferenceList = new List<short>();

            // Builds the absolute distance from value to every table entry, keeping table order.
            for (var countPercent = 0; countPercent < pwm2PercentConverter.Count; countPercent++)
            {
                var pwmValue = pwm2PercentConverter[countPercent];
                absoluteDifferenceList.Add((short) Math.Abs(pwmValue - value));
            }

            // Picks the smallest distance and returns the first index holding it, so ties go to
            // the lower percent. For example, value 800 is 86 from 714 and 9 from 809, which gives
            // 2.
            return
                absoluteDifferenceList.IndexOf(
                    absoluteDifferenceList.FirstOrDefault(d => d == absoluteDifferenceList.Min()));
        }

        #endregion Protected Methods
    }
}
