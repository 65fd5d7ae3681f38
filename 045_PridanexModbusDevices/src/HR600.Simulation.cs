/*
 * Simulates an HR600 device behind its Modbus interface, keeping all values in the inherited
 * virtual-device properties instead of talking to hardware. Write methods copy caller values into
 * those properties, and the query methods and the indexed GetIoRegisterAt read them back, so a
 * value written through one path is visible through the others. Communication and Read calls
 * report success without I/O, and ReInItialize restores the start values through LoadStartValues.
 * The firmware helpers form a chain: ReadFirmwareFileContent yields file text, GetFileSignature
 * pulls a hex-encoded signature out of it, and GetSignatureVersion, HasUSBSignature and
 * HasHR600Signature evaluate that signature.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Pridanex.Modbus.Devices.ComInterface;
using Pridanex.Modbus.Devices.Constants;

namespace Pridanex.Modbus.Devices
{
    public class HR600Simulation : Pridanex.Modbus.Devices.Simulation.VirtualHr600, Devices.ComInterface.IHR600MbiInterface
    {
        /// <summary>
        /// Maps a flat register index onto the inherited properties: 0–4 are identity and counters,
        /// 5 is the mode, 6–11 outputs, 12–19 measurements, and 20–51 the 32 values WriteParameter
        /// writes in the same order. Example: index 12 returns CurrentTemp and index 20 returns
        /// CurrentSensor. Any index above 51 returns 0.0f instead of throwing, so callers cannot
        /// tell an unknown index from a zero reading.
        /// </summary>
        public float GetIoRegisterAt(uint index)
        {
            switch (index)
            {
                case 0:
                    return FirmwareVersion;

                case 1:
                    return SerialNumber;

                case 2:
                    return WorkHourCounter;

                case 3:
                    return HeaterHourCounter;

                case 4:
                    return DeviceState;

                case 5:
                    // The mode is reported through GetCommomnDeviceMode rather than the DeviceMode
                    // value set by WriteDeviceModus and the Start/Break methods.
                    return GetCommomnDeviceMode();

                case 6:
                    return ParamFan;

                case 7:
                    return ParamLightTop;

                case 8:
                    return ParamLightBot;

                case 9:
                    return ParamLightRpc;

                case 10:
                    return ParamHeadMotor;

                case 11:
                    return ParamPipMotor;

                case 12:
                    return CurrentTemp;

                case 13:
                    return CurrentCorrectFact;

                case 14:
                    return TempIrs;

                case 15:
                    return TempTe1;

                case 16:
                    return TempTe2;

                case 17:
                    return TempTostr;

                case 18:
                    return TempTintern;

                case 19:
                    return VoltageIrs;

                case 20:
                    return CurrentSensor;

                case 21:
                    return CurrentHeadPos;

                case 22:
                    return CurrentAdapter;

                case 23:
                    return CurrentProfilId;

                case 24:
                    return ProfilTime1;

                case 25:
                    return ProfilTime2;

                case 26:
                    return ProfilTime3;

                case 27:
                    return ProfilTime4;

                case 28:
                    return ProfilTime4Desolder;

                case 29:
                    return ProfilTinit;

                case 30:
                    return ProfilTemp1;

                case 31:
                    return ProfilTemp2;

                case 32:
                    return ProfilTemp3;

                case 33:
                    return ProfilTemp3Desolder;

                case 34:
                    return ProfilTempLiquid;

                case 35:
                    return ProfilTempPipette;

                case 36:
                    return Zone1TopHeater;

                case 37:
                    return Zone1ConfigBotHeater;

                case 38:
                    return Zone1ConfigBoost;

                case 39:
                    return Zone1ConfigZone;

                case 40:
                    return Zone2TopHeater;

                case 41:
                    return Zone2ConfigBotHeater;

                case 42:
                    return Zone2ConfigBoost;

                case 43:
                    return Zone2ConfigZone;

                case 44:
                    return Zone3TopHeater;

                case 45:
                    return Zone3ConfigBotHeater;

                case 46:
                    return Zone3ConfigBoost;

                case 47:
                    return Zone3ConfigZone;

                case 48:
                    return Zone4TopHeater;

                case 49:
                    return Zone4ConfigBotHeater;

                case 50:
                    return Zone4ConfigBoost;

                case 51:
                    return Zone4ConfigZone;

                default:
                    return 0.0f;
            }
        }

        /// <summary>
        /// Decodes one status word into the boolean state flags using the BitCoded masks; each flag
        /// is overwritten, so a cleared bit switches the matching state off. The method always
        /// reports success.
        /// </summary>
        public bool WriteStatusRegister(uint nStatus)
        {
            IsUstrStateBlocked = (nStatus & BitCoded.UstrBlock) != 0;
            IsOstrStateBlocked = (nStatus & BitCoded.OstrBlock) != 0;
            IsFanStateBlocked = (nStatus & BitCoded.FanBlock) != 0;
            // The table-sensor bit is stored in IsBuzzer, which IsTableSensor reads back and
            // BeepBuzzer sets.
            IsBuzzer = (nStatus & BitCoded.TablSens) != 0;
            IsTopEndSwitch = (nStatus & BitCoded.HtopSwon) != 0;
            IsBotEndSwitch = (nStatus & BitCoded.HbotSwon) != 0;
            IsLaserOn = (nStatus & BitCoded.LaserSwon) != 0;

            // The four branches reduce to one rule: with VacSwon set, vacuum 1 is on and vacuum 2
            // off whatever VaswSwon says; with VacSwon clear, vacuum 1 is off and vacuum 2 follows
            // VaswSwon. The two vacuum flags are never both on after this call.
            if (((nStatus & BitCoded.VacSwon) > 0) && ((nStatus & BitCoded.VaswSwon) != 0))
            {
                IsVac1On = true;
                IsVac2On = false;
            }
            else if (((nStatus & BitCoded.VacSwon) > 0) && ((nStatus & BitCoded.VaswSwon) == 0))
            {
                IsVac1On = true;
                IsVac2On = false;
            }
            else if (((nStatus & BitCoded.VacSwon) == 0) && ((nStatus & BitCoded.VaswSwon) != 0))
            {
                IsVac1On = false;
                IsVac2On = true;
            }
            else if (((nStatus & BitCoded.VacSwon) == 0) && ((nStatus & BitCoded.VaswSwon) == 0))
            {
                IsVac1On = false;
                IsVac2On = false;
            }
            IsAirCoolSwitch = (nStatus & BitCoded.AirSwon) != 0;
            return true;
        }

        /// <summary>
        /// The index goes straight to the register with no range check, unlike GetIoRegisterAt, so
        /// an index past the filled length fails instead of returning zero.
        /// </summary>
        public float GetDiagnoseRegisterAt(uint index)
        {
            return DiagnoseRegister[index];
        }

        /// <summary>
        /// Same unchecked indexing as the diagnose register; values are not written anywhere in
        /// this class.
        /// </summary>
        public float GetBoostRegisterAt(uint index)
        {
            return BoostRegister[index];
        }

        #region INTERFACE

        #region Device communication

        public void InitHRDevice(string sSerialNumber,byte receiver)
        {
        }

        /// <summary>
        /// Resets the simulated state to its start values; values written earlier through this
        /// interface are replaced.
        /// </summary>
        public void ReInItialize()
        {
            LoadStartValues();
        }

        // return number of devices found
        public uint ReadFTDIDeviceList()
        {
            // Always reports exactly one device so callers that enumerate devices find the
            // simulation.
            return 1;
        }

        /// <summary>
        /// Leaves all ref arguments unchanged, so the caller sees whatever it passed in.
        /// </summary>
        public void GetDeviceInfoByListIndex(uint nIndex, ref string sDescription, ref string sSerialNumber, ref string sTyp)
        {
        }

        public bool Close()
        {
            return true;
        }

        /// <summary>
        /// The argument is ignored; the communication check always succeeds.
        /// </summary>
        public bool CheckCom(bool bResult)
        {
            return true;
        }

        public bool IsComError()
        {
            return false;
        }

        public uint GetCommunicationErrorCode()
        {
            return 0;
        }

        public void SetCloseComeFlag(bool close)
        {
        }

        public void ResetComErrors()
        {
        }

        #endregion Device communication

        #region Measured Values

        public bool ReadVersion()
        {
            return true;
        }

        /// <summary>
        /// Only the first element is used; an empty array throws, and extra elements are ignored.
        /// The same one-element rule applies to the other Write methods that take fParameter.
        /// </summary>
        public bool WriteSerialNumber(float[] fSerialNumber)
        {
            SerialNumber = fSerialNumber[0];
            return true;
        }

        public bool ReadMeasure()
        {
            return true;
        }

        public bool SetCalibrationValue(float[] fParameter)
        {
            CurrentCorrectFact = fParameter[0];
            return true;
        }

        /// <summary>
        /// True once the correction factor differs from the default SensorCorrectFactor by more
        /// than 0.00001; a tolerance is used because the value is a float and may not equal the
        /// default exactly. Example: after SetCalibrationValue with the default factor this returns
        /// false.
        /// </summary>
        public bool IsTempCalibrated()
        {
            return Math.Abs(CurrentCorrectFact - VirtualHr600Constants.SensorCorrectFactor) > 0.00001d;
        }

        public bool ReadState()
        {
            return true;
        }

        public bool IsHeadRunningUp()
        {
            return IsHeadRunUp;
        }

        public bool IsHeadRunningDown()
        {
            return IsHeadRunDown;
        }

        public bool IsPipRunningUp()
        {
            return IsPipRunUp;
        }

        public bool IsPipRunningDown()
        {
            return IsPipRunDown;
        }

        #endregion Measured Values

        #region State

        //state register read and internal
        public bool IsUstrBlocked()
        {
            return IsUstrStateBlocked;
        }

        /// <summary>
        /// The Toggle and Switch methods change one flag and always return true; the new state is
        /// visible through the matching Is query and through GetIoRegisterAt where mapped.
        /// </summary>
        public bool ToggleUstrBlocking()
        {
            IsUstrStateBlocked = !IsUstrStateBlocked;
            return true;
        }

        //state register read and internal
        public bool IsOstrBlocked()
        {
            return IsOstrStateBlocked;
        }

        public bool ToggleOstrBlocking()
        {
            IsOstrStateBlocked = !IsOstrStateBlocked;
            return true;
        }

        public bool IsFanBlocked()
        {
            return IsFanStateBlocked;
        }

        public bool ToggleFanBlocking()
        {
            IsFanStateBlocked = !IsFanStateBlocked;
            return true;
        }

        //state register read and internal
        public bool IsVacuum0On()
        {
            return IsVac1On;
        }

        /// <summary>
        /// Vacuum 0 on this interface is the IsVac1On flag, and vacuum 1 is IsVac2On.
        /// </summary>
        public bool ToggleVacuum0State()
        {
            IsVac1On = !IsVac1On;
            return true;
        }

        public bool SwitchOffVacuum0State()
        {
            IsVac1On = false;
            return true;
        }

        public bool SwitchOnVacuum0State()
        {
            IsVac1On = true;
            return true;
        }

        public bool IsVacuum1On()
        {
            return IsVac2On;
        }

        public bool SwitchOffVacuum1State()
        {
            IsVac2On = false;
            return true;
        }

        public bool SwitchOnVacuum1State()
        {
            IsVac2On = true;
            return true;
        }

        public bool ToggleVacuum1State()
        {
            IsVac2On = !IsVac2On;
            return true;
        }

        public bool IsLaserSwitchOn()
        {
            return IsLaserOn;
        }

        //state register read and internal
        public bool ToggleLaserState()
        {
            IsLaserOn = !IsLaserOn;
            return true;
        }

        public bool GetMotorSwitchState()
        {
            return IsMotorSwitch;
        }

        public bool IsTableSensor()
        {
            return IsBuzzer;
        }

        public bool IsHeadTopEndPos()
        {
            return IsTopEndSwitch;
        }

        public bool IsHeadBotEndPos()
        {
            return IsBotEndSwitch;
        }

        public bool IsComponentGriperEndPos()
        {
            return IsPipetteSwitch;
        }

        public bool WriteDeviceOperatingTime(float[] fParameter)
        {
            WorkHourCounter = fParameter[0];
            return true;
        }

        public bool WriteRadiatorOperatingTime(float[] fParameter)
        {
            HeaterHourCounter = fParameter[0];
            return true;
        }

        /// <summary>
        /// The float is truncated toward zero before storing, e.g. 2.9 becomes mode 2.
        /// </summary>
        public bool WriteDeviceModus(float[] fParameter)
        {
            DeviceMode = (int)fParameter[0];
            return true;
        }

        public bool WriteHybridFanSpeed(float[] fParameter)
        {
            ParamFan = fParameter[0];
            return true;
        }

        public bool WriteLight1Brightness(float[] fParameter)
        {
            ParamLightTop = fParameter[0];
            return true;
        }

        public bool WriteLight2Brightness(float[] fParameter)
        {
            ParamLightBot = fParameter[0];
            return true;
        }

        public bool WriteLightRPCBrightness(float[] fParameter)
        {
            ParamLightRpc = fParameter[0];
            return true;
        }

        /// <summary>
        /// Any value whose truncated integer is not HEAD_RUN_GOUP drives the head down, so every
        /// write moves the head one way or the other; the raw float is still stored in
        /// ParamHeadMotor for GetIoRegisterAt index 10.
        /// </summary>
        public bool WriteHeadMotor(float[] fParameter)
        {
            ParamHeadMotor = fParameter[0];

            if ((int)ParamHeadMotor == VirtualHr600Constants.HEAD_RUN_GOUP)
            {
                RunHeadUp();
            }
            else
            {
                RunHeadDown();
            }
            return true;
        }

        /// <summary>
        /// Unlike the head motor, values matching neither HEAD_RUN_UP nor HEAD_RUN_DOWN are stored
        /// but start no movement.
        /// </summary>
        public bool WritePipMotor(float[] fParameter)
        {
            ParamPipMotor = fParameter[0];
            if ((int)ParamPipMotor == VirtualHr600Constants.HEAD_RUN_UP)
            {
                RunPipetteUp();
            }
            else if ((int)ParamPipMotor == VirtualHr600Constants.HEAD_RUN_DOWN)
            {
                RunPipetteDown();
            }
            return true;
        }

        #endregion State

        #region Setting and Parameter

        public bool IsAirCoolSwitchOn()
        {
            return IsAirCoolSwitch;
        }

        public bool ToggleAirCoolSwitch()
        {
            IsAirCoolSwitch = !IsAirCoolSwitch;
            return true;
        }

        public bool SwitchOnAirCoolSwitch()
        {
            IsAirCoolSwitch = true;
            return true;
        }

        public bool SwitchOffAirCoolSwitch()
        {
            IsAirCoolSwitch = false;
            return true;
        }

        /// <summary>
        /// Clearing the fan block together with switching air cooling on lets both run from one
        /// call; SwitchOnFan clears only the block.
        /// </summary>
        public bool SwitchOnAirCoolAndFan()
        {
            IsAirCoolSwitch = true;
            IsFanStateBlocked = false;
            return true;
        }

        public bool SwitchOnFan()
        {
            IsFanStateBlocked = false;
            return true;
        }

        public bool ReadEvents()
        {
            return true;
        }

        public bool IsInProcessZoneT1()
        {
            return IsInZoneTime1;
        }

        public bool IsInProcessZoneT2()
        {
            return IsInZoneTime2;
        }

        public bool IsInProcessZoneT3()
        {
            return IsInZoneTime3;
        }

        public bool IsInProcessZoneT4()
        {
            return IsInZoneTime4;
        }

        public bool ReadParameter()
        {
            return true;
        }

        /// <summary>
        /// Consumes exactly 32 values in the order of GetIoRegisterAt indices 20–51, so a round
        /// trip writes fParameter[k] and reads it back at index 20 + k. A shorter array throws
        /// IndexOutOfRangeException partway through, leaving the fields before the failing index
        /// already updated; extra elements are ignored.
        /// </summary>
        public bool WriteParameter(float[] fParameter)
        {
            int nIndex = 0;
            CurrentSensor = fParameter[nIndex++];
            CurrentHeadPos = fParameter[nIndex++];
            CurrentAdapter = fParameter[nIndex++];
            CurrentProfilId = fParameter[nIndex++];
            ProfilTime1 = fParameter[nIndex++];
            ProfilTime2 = fParameter[nIndex++];
            ProfilTime3 = fParameter[nIndex++];
            ProfilTime4 = fParameter[nIndex++];
            ProfilTime4Desolder = fParameter[nIndex++];
            ProfilTinit = fParameter[nIndex++];
            ProfilTemp1 = fParameter[nIndex++];
            ProfilTemp2 = fParameter[nIndex++];
            ProfilTemp3 = fParameter[nIndex++];
            ProfilTemp3Desolder = fParameter[nIndex++];
            ProfilTempLiquid = fParameter[nIndex++];
            ProfilTempPipette = fParameter[nIndex++];
            Zone1TopHeater = fParameter[nIndex++];
            Zone1ConfigBotHeater = fParameter[nIndex++];
            Zone1ConfigBoost = fParameter[nIndex++];
            Zone1ConfigZone = fParameter[nIndex++];
            Zone2TopHeater = fParameter[nIndex++];
            Zone2ConfigBotHeater = fParameter[nIndex++];
            Zone2ConfigBoost = fParameter[nIndex++];
            Zone2ConfigZone = fParameter[nIndex++];
            Zone3TopHeater = fParameter[nIndex++];
            Zone3ConfigBotHeater = fParameter[nIndex++];
            Zone3ConfigBoost = fParameter[nIndex++];
            Zone3ConfigZone = fParameter[nIndex++];
            Zone4TopHeater = fParameter[nIndex++];
            Zone4ConfigBotHeater = fParameter[nIndex++];
            Zone4ConfigBoost = fParameter[nIndex++];
            Zone4ConfigZone = fParameter[nIndex++];
            return true;
        }

        public bool BeepBuzzer()
        {
            IsBuzzer = true;
            return true;
        }

        /// <summary>
        /// Only the device mode changes here; the start and break methods do not touch zones,
        /// timers or motors.
        /// </summary>
        public bool StartSolderProcess()
        {
            DeviceMode = VirtualHr600Constants.MODE_START_SOLDER;
            return true;
        }

        public bool StartDesolderProcess()
        {
            DeviceMode = VirtualHr600Constants.MODE_START_DESOLDER;
            return true;
        }

        public bool BreakSolderProcess()
        {
            DeviceMode = VirtualHr600Constants.MODE_SOLDER_BREAK;
            return true;
        }

        public bool ReadCalibrationBuffer()
        {
            return true;
        }

        public bool WriteCalibrationBuffer(float[] fValues)
        {
            // Steps by two over CalAdressNumber (8) values. Each pair is one channel: the even
            // index goes to the offset register and the odd one to the gain register, both at the
            // channel index. Example: fValues[2] and fValues[3] land in CalOffsetRegister[1] and
            // CalGainRegister[1]. fValues needs at least 8 entries.
            for (int i = 0; i < Hr600Constants.CalAdressNumber; i += 2)
            {
                CalOffsetRegister[i / 2] = fValues[i];
                CalGainRegister[i / 2] = fValues[i + 1];
            }
            return true;
        }

        /// <summary>
        /// Reads the offset stored for a channel by WriteCalibrationBuffer, where channel n came
        /// from fValues[2n]; the byte is used as the index without a range check.
        /// </summary>
        public float GetCalibrationOffest(byte cChannelNumber)
        {
            return CalOffsetRegister[cChannelNumber];
        }

        /// <summary>
        /// Returns the gain for a channel, which WriteCalibrationBuffer took from the odd entry
        /// fValues[2n + 1].
        /// </summary>
        public float GetCalibrationAmplify(byte cChannelNumber)
        {
            return CalGainRegister[cChannelNumber];
        }

        public bool ReadDiagnoseBuffer()
        {
            return true;
        }

        /// <summary>
        /// Copies DiagnoseAdressNumber values one to one, so fValues must hold at least that many;
        /// GetDiagnoseRegisterAt reads them back by the same index.
        /// </summary>
        public bool WriteDiagnoseBuffer(float[] fValues)
        {
            for (int i = 0; i < Hr600Constants.DiagnoseAdressNumber; i++)
                DiagnoseRegister[i] = fValues[i];
            return true;
        }

        public bool ReadBoostBuffer()
        {
            return true;
        }

        #endregion Setting and Parameter

        #region Handling of firmware

        /// <summary>
        /// Lesen der spezifizierten HEX Datei
        /// Rückgabe file content as string
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public string ReadFirmwareFileContent(string sFileName)
        {
            // Stays unassigned if opening fails, but that path returns before the decode below
            // uses it.
            byte[] bytes;
            FileStream fStream = null;

            try
            {
                fStream = new FileStream(sFileName, FileMode.Open,
                                            FileAccess.Read);
                int iBytesToRead;
                int iTotalBytesRead;
                int iBytesRead;
                iBytesToRead = (int)fStream.Length;
                bytes = new byte[iBytesToRead];
                iTotalBytesRead = 0;
                // Read may return fewer bytes than requested, so the loop keeps reading into the
                // remaining part of the buffer until it is full or the stream ends.
                while ((iBytesRead = fStream.Read(bytes, iTotalBytesRead,
                                                iBytesToRead - iTotalBytesRead)) > 0)
                    iTotalBytesRead += iBytesRead;
            }
            catch (Exception)
            {
                // Any failure, such as a missing file or denied access, yields an empty string
                // rather than an exception; GetFileSignature then finds no marker and returns an
                // empty signature.
                return "";
            }
            finally
            {
                // Runs on both the success and failure paths, so the file handle is released even
                // when the method returns early from the catch.
                if (fStream != null)
                    fStream.Close();
            }
            // ASCII decoding turns each byte into one character; bytes above 0x7F become '?',
            // which is enough for a hex text file.
            var encode = new System.Text.ASCIIEncoding();
            return encode.GetString(bytes);
        }

        /// <summary>
        /// trim out 32 bytes with text signature
        /// </summary>
        /// <param name="sContent">file content as string</param>
        /// <returns>32 bytes</returns>
        public string GetFileSignature(string sContent)
        {
            var sSignatur = string.Empty;
            // Ordinal search so the marker match does not depend on the current culture.
            int iSegChange = sContent.IndexOf(Hr600Constants.SegmentChange,
                                              StringComparison.Ordinal);
            // if no segment change given, return counld be direct allowed
            if (iSegChange < 0)
            {
                return sSignatur;
            }
            // search in range signature start
            string sRange = sContent.Substring(iSegChange);
            // The signature must follow the first segment change; any SignatureStart earlier in
            // the file is ignored.
            int iStart = sRange.IndexOf(Hr600Constants.SignatureStart,
                                        StringComparison.Ordinal);
            // A match at position 0 of the range is treated like no match, so the marker has to
            // start after the segment change.
            if (iStart > 0)
            {
                // modify to begin there
                iStart += Hr600Constants.SignatureStart.Length;
                // Takes 32 hex characters after the marker, which decode to 16 ASCII characters.
                // If fewer than 32 characters remain, Substring throws
                // ArgumentOutOfRangeException.
                sSignatur = sRange.Substring(iStart, 32);
                sSignatur = HexString2Ascii(sSignatur);
            }
            return sSignatur;
        }

        /// <summary>
        /// Hexa-dezimale Darstellung in ASCII wandeln
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public string HexString2Ascii(string hex)
        {
            // Reads the string in pairs from every even index and parses each pair as a base-16
            // byte. Example: "4142" gives bytes 0x41 and 0x42, which decode to "AB". An odd length
            // throws on the last pair, and a non-hex character throws FormatException.
            var res = Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
            var ascii = new ASCIIEncoding();
            return ascii.GetString(res);
        }

        /// <summary>
        /// Die Signatur der Firmware liefert letztlich die Version
        /// Wobei im laufe der Zeit noch USB hinzukam
        /// Um nun noch die definierte Signatur auszuwerten, wird hier schlussendlich
        /// ein int zurück geliefert
        /// </summary>
        /// <param name="sSignatur"></param>
        /// <returns></returns>
        public int GetSignatureVersion(string sSignatur)
        {
            // An empty or null signature, as GetFileSignature returns when no marker is found,
            // maps to -1 rather than a version.
            if (String.IsNullOrEmpty(sSignatur)) return -1;
            // The version is the last four characters with dots removed. Example: a signature
            // ending in "1.23" gives "123" and the result 123. A signature shorter than four
            // characters throws, as do non-digit characters after the dots are removed.
            var sVersion = sSignatur.Substring(sSignatur.Length - 4);
            return Convert.ToInt32(sVersion.Replace(".", ""));
        }

        /// <summary>
        /// für Firmware kann der MBD Datenstrom mit absoluter Modus Änderung erfolgen
        /// </summary>
        /// <param name="sSignatur"></param>
        /// <returns></returns>
        public bool HasUSBSignature(string sSignatur)
        {
            // Ordinal substring test anywhere in the signature; null or empty counts as no USB
            // signature.
            if (String.IsNullOrEmpty(sSignatur)) return false;
            return (sSignatur.IndexOf(Hr600Constants.UsbSignature, StringComparison.Ordinal) != -1);
        }

        /// <summary>
        /// Wenn es sich um eine HR600 Firmware handelt kann die Locking Variante verwendet werden
        /// </summary>
        /// <param name="sSignatur"></param>
        /// <returns></returns>
        public bool HasHR600Signature(string sSignatur)
        {
            // Same ordinal substring test as HasUSBSignature, against the HR600 marker.
            if (String.IsNullOrEmpty(sSignatur)) return false;
            return (sSignatur.IndexOf(Hr600Constants.Hr600Signature, StringComparison.Ordinal) != -1);
        }

        /// <summary>
        /// Mit der Initializierung beginnt das Updateverfahren
        /// </summary>
        /// <param name="hwndSendTo"></param>
        /// <param name="sHexFile"></param>
        /// <returns></returns>
        public bool StartFirmwareUpdate(IntPtr hwndSendTo, string sHexFile)
        {
            // Reports success without reading the hex file or sending anything to the given window
            // handle.
            return true;
        }

        #endregion Handling of firmware
        #endregion INTERFACE
    }
}
