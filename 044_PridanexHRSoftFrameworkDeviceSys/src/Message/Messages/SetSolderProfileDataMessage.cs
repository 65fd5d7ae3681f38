/*
 * Packs a solder profile into one write command for the control board. The constructor only stores
 * the profile and the desolder flag. SerializePayload does the work: it chooses the solder, heat
 * and cool zones for soldering or desoldering and finds heating zones 1 and 2. For seven- or
 * eight-zone profiles it replaces those two heating zones with copies. It then writes the result
 * as a 27-byte payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl.Message.Messages
{
    /// <summary>
    /// This class provides a message to send data of solder profile to the soldering
    /// </summary>
    public sealed class SetSolderProfileDataMessage : BaseSystemControlDataMessage
    {
        public SetSolderProfileDataMessage(Common.Interfaces.Entities.IPridanexProfileEntity profile, bool desolderProcess)
            : base(CommunicationComponent.ControlBoard, FunctionCode.Write)
        {
            Profile = profile;
            DesolderProcess = desolderProcess;
            RegisterAddress = 0x4C20;
        }

        public SetSolderProfileDataMessage(byte[] data) : base(data)
        {
            Deserailize(data);
        }

        public bool DesolderProcess { get; }

        public Common.Interfaces.Entities.IPridanexProfileEntity Profile { get; }

        protected override void SerializePayload()
        {
            base.SerializePayload();

            // An unset profile is only detected here, when the payload is built, not when the
            // message is constructed.
            if (Profile == null)
            {
                throw new ArgumentNullException("The profile for sending to soldering machine is not set!");
            }

            ushort initialTemperatureLine1 = Convert.ToUInt16(Profile.InitialTemperature);

            // Heating zones are matched by type and by number 1 or 2. If none matches, the zone
            // stays null until the count checks below or the completeness check.
            var timeZone1 = Profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.HeatingPhase && tz.TimeZoneNumber == 1);
            var timeZone2 = Profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.HeatingPhase && tz.TimeZoneNumber == 2);

            Common.Interfaces.Entities.IPridanexTimeZoneEntity timeZoneSolder;
            Common.Interfaces.Entities.IPridanexTimeZoneEntity timeZoneHeat;
            Common.Interfaces.Entities.IPridanexTimeZoneEntity timeZoneCool;

            // Desoldering zones are used only when a desolder run is requested and the profile is
            // not synchronized. A synchronized profile sends the soldering zones even for a
            // desolder run.
            if (DesolderProcess && !Profile.IsSynchronized)
            {
                timeZoneSolder = Profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.Desoldering);
                timeZoneHeat = Profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.HeatingPhasePreDesoldering);
                timeZoneCool = Profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.CoolDownPhaseDesoldering);
            }
            else
            {
                timeZoneSolder = Profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.Soldering);
                timeZoneHeat = Profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.HeatingPhasePreSoldering);
                timeZoneCool = Profile.TimeZones.FirstOrDefault(tz => tz.TimeZoneType == PridanexTimeZoneType.CoolDownPhaseSoldering);
            }

            // Hack for set solder profile on Soldering and Desoldering Machines.
            if (Profile.TimeZones.Count == 8)
            {
                // Eight zones in total: zone 2 becomes a copy of the old heating zone 1, and zone
                // 1 becomes a copy of the chosen solder zone with time 0. Zone 1 therefore sends
                // the solder temperature with zero time.
                timeZone2 = (Common.Interfaces.Entities.IPridanexTimeZoneEntity)timeZone1?.Clone();
                timeZone1 = (Common.Interfaces.Entities.IPridanexTimeZoneEntity)timeZoneSolder?.Clone();
                timeZone1.TimeValue = 0;
            }

            if (Profile.TimeZones.Count == 7)
            {
                // Seven zones in total: both heating zones become copies of the solder zone with
                // time 0. Both send the solder temperature with zero time, whatever heating zones
                // the profile holds.
                timeZone1 = (Common.Interfaces.Entities.IPridanexTimeZoneEntity)timeZoneSolder?.Clone();
                timeZone1.TimeValue = 0;
                timeZone2 = (Common.Interfaces.Entities.IPridanexTimeZoneEntity)timeZoneSolder?.Clone();
                timeZone2.TimeValue = 0;
            }

            // If any of the five zones is still missing, serialization stops with a general
            // exception before Payload is assigned here.
            if (timeZone1 == null || timeZone2 == null || timeZoneSolder == null ||
                timeZoneHeat == null || timeZoneCool == null)
            {
                throw new Exception("Profile to set on soldering machine is incomplete!");
            }

            // Layout: liquid temperature and initial temperature, then the temperatures of heating
            // zone 1, heating zone 2, solder, heat and cool. The five times follow in the same
            // order, then pipette temperature. Each value takes two bytes from BitConverter, 26
            // bytes in all.
            var payloadTemp = new List<byte>();
            payloadTemp.AddRange(BitConverter.GetBytes((ushort)Profile.TemperaturLiquid)); // Fluidtemperature
            payloadTemp.AddRange(BitConverter.GetBytes(initialTemperatureLine1)); // Preheat-Temperatur Komponente
            payloadTemp.AddRange(BitConverter.GetBytes((ushort)timeZone1.Temperature));
            payloadTemp.AddRange(BitConverter.GetBytes((ushort)timeZone2.Temperature));
            payloadTemp.AddRange(BitConverter.GetBytes((ushort)timeZoneSolder.Temperature));
            payloadTemp.AddRange(BitConverter.GetBytes((ushort)timeZoneHeat.Temperature));
            payloadTemp.AddRange(BitConverter.GetBytes((ushort)timeZoneCool.Temperature));
            payloadTemp.AddRange(BitConverter.GetBytes((ushort)timeZone1.TimeValue));
            payloadTemp.AddRange(BitConverter.GetBytes((ushort)timeZone2.TimeValue));
            payloadTemp.AddRange(BitConverter.GetBytes((ushort)timeZoneSolder.TimeValue));
            payloadTemp.AddRange(BitConverter.GetBytes((ushort)timeZoneHeat.TimeValue));
            payloadTemp.AddRange(BitConverter.GetBytes((ushort)timeZoneCool.TimeValue));
            payloadTemp.AddRange(BitConverter.GetBytes((ushort)Profile.TempraturePipette)); // Pipette Temperature
            // One sensor byte closes the payload, giving 27 bytes in total.
            payloadTemp.Add((byte)Profile.Sensor); // Sensor active or not

            Payload = payloadTemp;
        }
    }
}
