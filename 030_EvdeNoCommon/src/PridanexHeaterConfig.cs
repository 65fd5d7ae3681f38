/*
 * Settings for one heater zone of a profile, kept linked to the profile's four heater-config
 * slots. Setting Zone clears the slot of the old zone and puts this object in the slot of the new
 * one, with zones 0 to 3 mapping to HeatertConfig1 to HeatertConfig4; other values, including the
 * initial -1, touch no slot. Setting Profile does not relink, so Profile has to be set before Zone
 * for the link to be made. CopyTo and Clone copy every setting except Profile and WriteProtected.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.Common
{
    public class PridanexHeaterConfig : IPridanexHeaterConfig
    {
        private IPridanexProfile _profile;

        #region IPridanexHeaterConfig Members

        /// <summary>
        /// Replacing the profile leaves the old profile's slot pointing at this object and does not
        /// fill the new one.
        /// </summary>
        public virtual IPridanexProfile Profile
        {
            get { return _profile; }
            set { _profile = value; }
        }

        /// <summary>
        /// -1 means no zone yet; it matches no slot.
        /// </summary>
        private long _zone = -1;

        public long Zone
        {
            get { return _zone; }
            set
            {
                // An unchanged value returns early so the same slot is not cleared and set again.
                if (_zone == value)
                    return;

                //Change referencing...remove from last profile instance.
                SetProfileHeaterConfigForZone(_profile, _zone, null);
                _zone = value;
                //Change referencing...add to this new profile instance.
                SetProfileHeaterConfigForZone(_profile, _zone, this);
            }
        }

        public bool TopHeater1Enable { get; set; }

        public bool TopHeater2Enable { get; set; }

        public bool BotHeater1Enable { get; set; }

        public bool BotHeater2Enable { get; set; }

        public bool BotHeater3Enable { get; set; }

        public long BoostBotHeater1 { get; set; }

        public long BoostBotHeater2 { get; set; }

        public long BoostBotHeater3 { get; set; }

        public long ControlMode { get; set; }

        public long FanSpeed { get; set; }

        public long Balance { get; set; }

        public long IR2FanBalance { get; set; }

        public long ContactOffset { get; set; }

        public bool BotHeater1Fixed { get; set; }

        public bool BotHeater2Fixed { get; set; }

        public bool BotHeater3Fixed { get; set; }

        public bool HotAirEnable { get; set; }

        public bool PipetteEnable { get; set; }

        public bool HasValidData
        {
            get
            {
                // Valid only for zones 0 to 3 with a profile, the same range the slot switch
                // handles.
                bool result = Zone >= 0 && Zone < 4;
                result = result && Profile != null;
                return result;
            }
        }

        /// <summary>
        /// The copy has no profile, so assigning its zone links no slot and it stays detached.
        /// </summary>
        public virtual IPridanexHeaterConfig Clone()
        {
            IPridanexHeaterConfig heaterConfCopy = new PridanexHeaterConfig();
            return CopyTo(heaterConfCopy);
        }

        #endregion

        public bool WriteProtected { get; set; }

        /// <summary>
        /// A null config clears the slot. Example: moving from zone 1 to zone 2 sets HeatertConfig2
        /// to null, then HeatertConfig3 to this object.
        /// </summary>
        private static void SetProfileHeaterConfigForZone(IPridanexProfile profile, long zone, IPridanexHeaterConfig pridanexHeaterConfig)
        {
            if (profile == null)
                return;
            switch (zone)
            {
                case 0:
                    profile.HeatertConfig1 = pridanexHeaterConfig;
                    break;
                case 1:
                    profile.HeatertConfig2 = pridanexHeaterConfig;
                    break;
                case 2:
                    profile.HeatertConfig3 = pridanexHeaterConfig;
                    break;
                case 3:
                    profile.HeatertConfig4 = pridanexHeaterConfig;
                    break;
            }
        }

        /// <summary>
        /// Returns the destination for chaining, or null for a null destination.
        /// </summary>
        public virtual IPridanexHeaterConfig CopyTo(IPridanexHeaterConfig destination)
        {
            if (destination == null)
                return null;
            destination.Balance = Balance;
            destination.BoostBotHeater1 = BoostBotHeater1;
            destination.BoostBotHeater2 = BoostBotHeater2;
            destination.BoostBotHeater3 = BoostBotHeater3;
            destination.BotHeater1Enable = BotHeater1Enable;
            destination.BotHeater2Enable = BotHeater2Enable;
            destination.BotHeater3Enable = BotHeater3Enable;
            destination.ControlMode = ControlMode;
            destination.FanSpeed = FanSpeed;
            destination.TopHeater1Enable = TopHeater1Enable;
            destination.TopHeater2Enable = TopHeater2Enable;
            // On a PridanexHeaterConfig destination this goes through the zone setter, so it
            // relinks slots only when that destination already has a profile.
            destination.Zone = Zone;
            destination.IR2FanBalance = IR2FanBalance;
            destination.ContactOffset = ContactOffset;
            destination.BotHeater1Fixed = BotHeater1Fixed;
            destination.BotHeater2Fixed = BotHeater2Fixed;
            destination.BotHeater3Fixed = BotHeater3Fixed;
            destination.HotAirEnable = HotAirEnable;
            destination.PipetteEnable = PipetteEnable;
            return destination;
        }

        public override string ToString()
        {
            return "Zone " + Zone;
        }
    }
}
