using System;
using System.IO;
using System.Text;
using System.Linq;

using Pridanex.Usb.Protocol.Modbus;
using Pridanex.Modbus.Devices.ComInterface;
using Pridanex.Modbus.Devices.Constants;

using RentaNex;

namespace Pridanex.Modbus.Devices
{
    /// <summary>
    /// Control class of the HR600 device
    /// </summary>
    public class HR600MBI: ModBus2Ftdi, IHR600MbiInterface
    {
        #region error event handler interface

        public event VacuumStateChangedHandler VacuumChangedEvent;
        public event ComInterface.HeadStateHandler HeadStateEvent;  
        public event PipetteStateHandler PipetteStateEvent;
        #endregion

        #region public variables & members
        /// <summary>
        /// Receiver byte of the hybridreworkstation
        /// </summary>
        public byte _cReceiver;
        /// <summary>
        /// IO-Bereich, dir Lesen/Schreiben
        /// </summary>
        public float[] IoRegister;
        /// <summary>
        /// Temporärer Buffer.
        /// </summary>
        public float[] BufferUpload;
        /// <summary>
        /// Kalibrierungsparameter-Register, lesend und schreibend zugreifbar
        /// </summary>
        public float[] CalibrationRegister;
        /// <summary>
        /// Diagnosis register
        /// </summary>
        public float[] DiagnoseRegister;
        /// <summary>
        /// Boost registers
        /// </summary>
        public float[] BoostRegister;

        #endregion protected variables

        #region Constructor

        public HR600MBI()
        {
            // Uses an empty serial number and receiver 0.
            InitHRDevice("", 0);
        }

        /// <summary>
        /// Der Konstruktor und alle Methoden besitzen die gleiche Signatur wie in der 
        /// Dll, aber die Zugriffes sind zum Teil vert. Der ComClient dient nur als 
        /// Durchleiter. Durch diese Vorgehensweise ist auch die Verwendung mit Lv möglich.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="receiver"></param>
        public HR600MBI(string serialNumber, byte receiver): base(serialNumber)
        {
            InitHRDevice(serialNumber, receiver);
        }
        #endregion

        #region initialize

        /// <summary>
        /// Initialisiert
        /// Allocieren der Register
        /// </summary>
        /// <param name="sSerialNumber">SN of the device</param>
        /// <param name="receiver">Receiver byte</param>
        /// <returns></returns>
        public void InitHRDevice(string sSerialNumber, byte receiver)
        {
            // receiver byte of hybridreworkstation
            _cReceiver = receiver;

            // Arrays are allocated only while still null. Calling InitHRDevice again keeps the
            // buffer arrays and their contents; only IoRegister is zeroed. IoRegister mirrors
            // registers 0 to 60: 0-1 version, 2-11 state, 12-19 measurement, 20-51 process
            // parameters, 52 parameter flag.
            if(IoRegister == null)
                IoRegister = new float[61];
            for (int i = 0; i < 61; i++)
            {
                IoRegister[i] = 0.0f;
            }
            // Slot 13 starts at 1.0, so IsTempCalibrated reports true until the first ReadMeasure
            // replaces it with the device's register 13.
            IoRegister[13] = 1.0f;

            if(BufferUpload == null)
                BufferUpload = new float[80];
            
            if(CalibrationRegister == null)
                CalibrationRegister = new float[8];
            
            if(DiagnoseRegister == null)
                DiagnoseRegister = new float[20];
            
            if(BoostRegister == null)
                BoostRegister = new float[6];


            //Initialize the FTDI UNIT
            SetSerialNumber(sSerialNumber);
        }

        public override void ReInItialize()
        {
            base.ReInItialize();

            // Only IoRegister is reset, again with slot 13 preset to 1.0. The calibration,
            // diagnose, boost and upload buffers keep their last contents.
            for (int i = 0; i < 61; i++)
            {
                IoRegister[i] = 0.0f;
            }
            IoRegister[13] = 1.0f;
        }
        #endregion

        public void SetCloseComeFlag(bool bCloseCom)
        {
            base.SetCloseComeFlag(bCloseCom);
        }

        public void ResetComErrors()
        {
            base.ResetComErrors();
        }

        public float GetIoRegisterAt(uint index)
        {
            // Returns the cached copy from the last read, not a live value. Indexes above 60 throw
            // IndexOutOfRangeException.
            return IoRegister[index];
        }

        public float GetDiagnoseRegisterAt(uint index)
        {
            // Filled only by ReadDiagnoseBuffer; indexes above 19 throw.
            return DiagnoseRegister[index];
        }

        public float GetBoostRegisterAt(uint index)
        {
            // Filled only by ReadBoostBuffer; indexes above 5 throw.
            return BoostRegister[index];
        }

        #region digital read / write methods

        /// <summary>
        /// Reads the sw/hw-version of the controller.
        /// </summary>
        /// <returns></returns>
        public bool ReadVersion()
        {
            bool bResult = false;

            float[] fValues;

            fValues = new float[2];

            //try some times
            while (!bResult)
            {
                // erst einmal realiseren
                bResult = ReadAdress(fValues, _cReceiver, 0, 2);
                // if function breaks by comport error cancel the invoke
                if (!CheckCom(bResult))
                {
                    break;
                }
            }

            if (bResult)
            {
                uint j = 0;

                for (uint i = 0; i < 2; i++)
                {
                    //Achtung die stimmen nicht, die passen zu der orginal
                    //DLL dort wird entspechend den bekannten Parametern geschrieben
                    IoRegister[j] = fValues[i];
                    j++;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Writes the serialnumber of the device
        /// </summary>
        /// <param name="fSerialNumber"></param>
        /// <returns></returns>
        public bool WriteSerialNumber(float[] fSerialNumber)
        {
            bool bResult = false;
            // erst einmal realiseren
            bResult = WriteAdress(fSerialNumber, _cReceiver, 1, 1);
            CheckCom(bResult);
            return bResult;
        }

        /// <summary>
        /// Read the temperature/vacuum values from the devicestation.
        /// </summary>
        /// <returns></returns>
        public bool ReadMeasure()
        {
            bool bResult = false;
            float[] fValues;

            fValues = new float[8];
            // erst einmal realiseren
            bResult = ReadAdress(fValues, _cReceiver, 12, 8);
            CheckCom(bResult);

            if (bResult)
            {
                // Parameter übertragen
                uint j = 12;

                for (uint i = 0; i < 8; i++)
                {
                    //Achtung die stimmen nicht, die passen zu der orginalen
                    //DLL dort wird entspechend den bekannten Parametern geschrieben
                    IoRegister[j] = fValues[i];
                    j++;
                }
            }

            return bResult;

        }

        /// <summary>
        /// Set calibration mode of the devicestation.
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        public bool SetCalibrationValue(float[] fParameter)
        {
            bool bResult = false;
            // erst einmal realiseren
            bResult = WriteAdress(fParameter, _cReceiver, 13, 1);
            CheckCom(bResult);
            return bResult;
        }

        /// <summary>
        /// Prüft, ob die Temperaturwerte abgeglichen sind.
        /// In diesem Fall wird "Sensors Temperatures" in der Anwendung
        /// "HR600 Maintenance' gesetzt
        /// </summary>
        /// <returns></returns>
        public bool IsTempCalibrated()
        {
            // Slot 13 is written by SetCalibrationValue and read back by ReadMeasure. The
            // comparison is exact against 1.0f, so any other value, including 0, means not
            // calibrated.
            if (IoRegister[13].Equals(1.0f))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Read all values of the devicestation.
        /// </summary>
        /// <returns></returns>
        public bool ReadState()
        {
            bool bResult = false;
            float[] fValues;

            fValues = new float[10];
            // erst einmal realiseren
            bResult = ReadAdress(fValues, _cReceiver, 2, 10);
            CheckCom(bResult);

            if (bResult)
            {
                // Registers 2 to 11 include the status word at slot 4, which every status query
                // and toggle reads. Call this before toggling to start from the device's current
                // bits.
                uint j = 2;
                for (uint i = 0; i < 10; i++)
                {
                    //Achtung die stimmen nicht, die passen zu der orginalen
                    //DLL dort wird entspechend den bekannten Parametern geschrieben
                    IoRegister[j] = fValues[i];
                    j++;
                }
            }

            return bResult;
        }

        #region statusregister

        /// <summary>
        /// Sends nStatus to register 4 as the float with the same bit pattern. For example, 0x2000
        /// goes out as bytes 00 20 00 00, not as 8192.0f. IoRegister[4] is not updated here. A
        /// second toggle before the next ReadState therefore starts from the same cached word and
        /// sends the same value again.
        /// </summary>
        public bool WriteStatusRegister(uint nStatus)
        {
            bool bResult = false;

            //Parameter übertragen
            byte[] bValues;
            float[] fValues;

            // transform in a byte array
            bValues = BitConverter.GetBytes(nStatus);

            fValues = new float[1];

            fValues[0] = BitConverter.ToSingle(bValues, 0);

            //only one single parameter
            bResult = WriteAdress(fValues, _cReceiver, 4, 1);

            CheckCom(bResult);

            return bResult;
        }

        private uint GetStatusRegister()
        {
            // The status word is kept in a float slot, so its four raw bytes are reinterpreted as
            // a uint, not converted; the float's numeric value means nothing. It is only as fresh
            // as the last ReadState. Bits used below: 0x1 ustr block, 0x2 ostr block, 0x4 fan
            // block, 0x8/0x10 head up/down, 0x20/0x8000 pipette up/down, 0x40 table, 0x80/0x100
            // head top/bottom, 0x200 gripper, 0x400 laser, 0x800/0x1000 vacuum 0/1, 0x2000 air
            // cool, 0x4000 motor switch, 0x10000 to 0x80000 zones T1 to T4.
            var bytes = BitConverter.GetBytes(IoRegister[4]);
            uint statusReg = BitConverter.ToUInt32(bytes, 0);
            return statusReg;
        }

        /// <summary>
        /// Returns true if head is moving up
        /// </summary>
        /// <returns></returns>
        public bool IsHeadRunningUp()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x8u) != 0);
        }

        /// <summary>
        /// Returns true if head is moving down
        /// </summary>
        /// <returns></returns>
        public bool IsHeadRunningDown()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x10u) != 0);
        }

        /// <summary>
        /// Returns true if pipette is moving up
        /// </summary>
        /// <returns></returns>
        public bool IsPipRunningUp()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x20u) != 0);
        }

        /// <summary>
        /// Returns true if pipette is moving down
        /// </summary>
        /// <returns></returns>
        public bool IsPipRunningDown()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x8000u) != 0);
        }

        // ustr block bit
        public bool IsUstrBlocked()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x1u) != 0);
        }

        // ustr block bit
        public bool ToggleUstrBlocking()
        {
            uint statusReg = GetStatusRegister();
            statusReg = statusReg ^ 0x1u;
            return WriteStatusRegister(statusReg);
        }

        //ostr block bit
        public bool IsOstrBlocked()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x2u) != 0);
        }

        //ostr block bit
        public bool ToggleOstrBlocking()
        {
            uint statusReg = GetStatusRegister();
            statusReg = statusReg ^ 0x2u;
            return WriteStatusRegister(statusReg);
        }

        // fan block
        public bool IsFanBlocked()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x4u) != 0);
        }

        // block fan
        public bool ToggleFanBlocking()
        {
            uint statusReg = GetStatusRegister();
            statusReg = statusReg ^ 0x4u;
            return WriteStatusRegister(statusReg);
        }

        // switch on fan
        public bool SwitchOnFan()
        {
            uint statusReg = GetStatusRegister();
            // 0x4 is the fan block bit that IsFanBlocked reports, so clearing it lets the fan run.
            statusReg &= ~0x4u;
            return WriteStatusRegister(statusReg);
        }

        // vacuum pad
        public bool IsVacuum0On()
        {
            uint statusReg = GetStatusRegister();

            // if set and no vacuum 1
            if (((statusReg & 0x1000u) == 0) 
                && ((statusReg & 0x800u) != 0) )
                return true;
            else
                return false;
        }

        //toggle 
        public bool ToggleVacuum0State()
        {
            uint statusReg = GetStatusRegister();
            // 0x800 is flipped first and 0x1000 cleared afterwards, so the written word never
            // holds both vacuum bits. Toggling while vacuum 1 is on turns vacuum 0 on instead.
            statusReg = statusReg ^ 0x800u;

            statusReg &= ~0x1000u;

            return WriteStatusRegister(statusReg);
        }

        //switch off
        public bool SwitchOffVacuum0State()
        {
            uint statusReg = GetStatusRegister();
            // switch off all bits for vacuum 0
            statusReg &= ~0x800u;
            statusReg &= ~0x1000u;

            return WriteStatusRegister(statusReg);
        }

        //switch on
        public bool SwitchOnVacuum0State()
        {
            uint statusReg = GetStatusRegister();
            // switch on all bits for vacuum 0
            statusReg |= 0x800u;
            statusReg &= ~0x1000u;

            return WriteStatusRegister(statusReg);
        }

        // vacuum pipette
        public bool IsVacuum1On()
        {
            uint statusReg = GetStatusRegister();

            // if set and no vacuum 0
            if (((statusReg & 0x1000u) > 0)
               && ((statusReg & 0x800u) == 0))
                return true;
            else
                return false;
        }

        //toggle
        public bool ToggleVacuum1State()
        {
            uint statusReg = GetStatusRegister();

            // switch off all bits for vacuum 0
            statusReg &= ~0x800u;
            statusReg = statusReg ^ 0x1000u;
            
            return WriteStatusRegister(statusReg);
        }

        //switch off
        public bool SwitchOffVacuum1State()
        {
            uint statusReg = GetStatusRegister();
            // switch off all bits for vacuum
            statusReg &= ~0x800u;
            statusReg &= ~0x1000u;

            return WriteStatusRegister(statusReg);
        }

        //switch on
        public bool SwitchOnVacuum1State()
        {
            uint statusReg = GetStatusRegister();
            // switch off all bits for vacuum 0
            statusReg &= ~0x800u;
            statusReg |= 0x1000u;

            return WriteStatusRegister(statusReg);
        }

        //laser switch
        public bool IsLaserSwitchOn()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x400u) != 0);
        }

        //laser toggle
        public bool ToggleLaserState()
        {
            uint statusReg = GetStatusRegister();
            statusReg = statusReg ^ 0x400u;
            return WriteStatusRegister(statusReg);
        }

        //air coolswitch
        public bool IsAirCoolSwitchOn()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x2000u) != 0);
        }

        //air cool toggle
        public bool ToggleAirCoolSwitch()
        {
            uint statusReg = GetStatusRegister();
            statusReg = statusReg ^ 0x2000u;
            return WriteStatusRegister(statusReg);
        }

        public bool SwitchOnAirCoolSwitch()
        {
            uint statusReg = GetStatusRegister();
            statusReg |= 0x2000u;
            return WriteStatusRegister(statusReg);
        }

        public bool SwitchOffAirCoolSwitch()
        {
            uint statusReg = GetStatusRegister();
            statusReg &= ~0x2000u;
            return WriteStatusRegister(statusReg);
        }

        //Schaltet Aircool und Fan als Batchprozess
        // Motor bleibt unberührt
        public bool SwitchOnAirCoolAndFan()
        {
            // Both bits change in a single write, so air cooling and fan switch together. The
            // motor bit 0x4000 and every other bit are written back as cached.
            uint statusReg = GetStatusRegister();
            statusReg |= 0x2000u;
            statusReg &= ~0x4u;
            return WriteStatusRegister(statusReg);
        }

        //Motorschalter auslesen
        public bool GetMotorSwitchState()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x4000u) != 0);

        }
        //tisch sensor
        public bool IsTableSensor()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x40u) != 0);
        }

        //head tob endpos sensor
        public bool IsHeadTopEndPos()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x80u) != 0);
        }

        //head bottom endpos sensor
        public bool IsHeadBotEndPos()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x100u) != 0);
        }

        //component griper sensor
        public bool IsComponentGriperEndPos()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x200u) != 0);
        }

        //Prozesszone
        public bool IsInProcessZoneT1()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x10000u) != 0);
        }

        //Prozesszone
        public bool IsInProcessZoneT2()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x20000u) != 0);
        }

        //Prozesszone
        public bool IsInProcessZoneT3()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x40000u) != 0);
        }

        //Prozesszone
        public bool IsInProcessZoneT4()
        {
            uint statusReg = GetStatusRegister();
            return ((statusReg & 0x80000u) != 0);
        }

        #endregion

        /// <summary>
        /// Writes the operating time of the devicestation.
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        public bool WriteDeviceOperatingTime(float[] fParameter)
        {
            bool bResult = false;
            // erst einmal realiseren
            bResult = WriteAdress(fParameter, _cReceiver, 2, 1);
            CheckCom(bResult);
            return bResult;
        }

        /// <summary>
        /// Writes the operating time of the radiator.
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        public bool WriteRadiatorOperatingTime(float[] fParameter)
        {
            bool bResult = false;
            // erst einmal realiseren
            bResult = WriteAdress(fParameter, _cReceiver, 3, 1);
            CheckCom(bResult);
            return bResult;
        }

        /// <summary>
        /// Writes the current device modus, e.g Soldering or Desoldering
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        public bool WriteDeviceModus(float[] fParameter)
        {
            bool bResult = false;
            // erst einmal realiseren
            bResult = WriteAdress(fParameter, _cReceiver, 5, 1);
            CheckCom(bResult);
            return bResult;
        }

        /// <summary>
        /// Writes the fan speed.
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        public bool WriteHybridFanSpeed(float[] fParameter)
        {
            bool bResult = false;
            // erst einmal realiseren
            bResult = WriteAdress(fParameter, _cReceiver, 6, 1);
            CheckCom(bResult);
            return bResult;
        }

        /// <summary>
        /// Writes the light 1 brightness.
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        public bool WriteLight1Brightness(float[] fParameter)
        {
            bool bResult = false;
            // erst einmal realiseren
            bResult = WriteAdress(fParameter, _cReceiver, 7, 1);
            CheckCom(bResult);
            return bResult;
        }

        /// <summary>
        /// Writes the light 2 brightness.
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        public bool WriteLight2Brightness(float[] fParameter)
        {
            bool bResult = false;
            // erst einmal realiseren
            bResult = WriteAdress(fParameter, _cReceiver, 8, 1);
            CheckCom(bResult);
            return bResult;
        }

        /// <summary>
        /// Writes the light RPC brightness.
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        public bool WriteLightRPCBrightness(float[] fParameter)
        {
            bool bResult = false;
            // erst einmal realiseren
            bResult = WriteAdress(fParameter, _cReceiver, 9, 1);
            CheckCom(bResult);
            return bResult;
        }

        /// <summary>
        /// Writes the current head motor state.
        /// </summary>
        /// <param name="fParameter">Stepvalue for the head motor, 
        /// negative values moves up,
        /// poitive values moves down.</param>
        /// <returns></returns>
        public bool WriteHeadMotor(float[] fParameter)
        {
            bool bResult = false;
            // erst einmal realiseren
            bResult = WriteAdress(fParameter, _cReceiver, 10, 1);
            CheckCom(bResult);
            return bResult;
        }
        
        /// <summary>
        /// Writes the current pip motor state.
        /// </summary>
        /// <param name="fParameter">Stepvalue for the pip motor, 
        /// negative values moves up,
        /// positive values moves down.</param>
        /// <returns></returns>
        public bool WritePipMotor(float[] fParameter)
        {
            bool bResult = false;
            // erst einmal realiseren
            bResult = WriteAdress(fParameter, _cReceiver, 11, 1);
            CheckCom(bResult);
            return bResult;
        }


        #endregion

        #region specialised helper methods
        
        /// <summary>
        /// stars the soldering process
        /// </summary>
        /// <returns></returns>
        public bool StartSolderProcess()
        {
            bool bResult = false;

            float[] fParameter;
            fParameter = new float[1];
            // Mode values go to register 5: 100 here, 110 in StartDesolderProcess, 8 in
            // BreakSolderProcess.
            fParameter[0] = 100;

            bResult = WriteDeviceModus(fParameter);

            return bResult;
        }

        /// <summary>
        /// stars the desoldtering process
        /// </summary>
        /// <returns></returns>
        public bool StartDesolderProcess()
        {
            bool bResult = false;

            float[] fParameter;
            fParameter = new float[1];
            fParameter[0] = 110;

            bResult = WriteDeviceModus(fParameter);

            return bResult;
        }

        /// <summary>
        /// Breaks a solder or desolder process
        /// </summary>
        /// <returns></returns>
        public bool BreakSolderProcess()
        {
            bool bResult = false;

            float[] fParameter;
            fParameter = new float[1];

            // 8 = JOB_CANCEL
            fParameter[0] = 8;


            bResult = WriteDeviceModus(fParameter);

            return bResult;
        }

        /// <summary>
        /// Activates the buzzer for some seconds
        /// </summary>
        /// <returns></returns>
        public bool BeepBuzzer()
        {
            return WriteDirect(1.0f, Hr600Constants.WriteBuzzerRegister);
        }

        /// <summary>
        /// reads the complette process parameter set
        /// </summary>
        /// <returns></returns>
        public bool ReadParameter()
        {
            bool bResult = false;
            float[] fParameter;
            
            fParameter = new float[32];
            // erst einmal realiseren
            bResult = ReadAdress(fParameter, _cReceiver, 20, 32);

            CheckCom(bResult);

            if (bResult)
            {
                //Parameter übertragen
                uint j = 20;

                for (uint i = 0; i < 32; i++)
                {
                    //Achtung die stimmen nicht, die passen zu der orginal
                    //DLL dort wird entspechend den bekannten Parametern geschrieben
                    IoRegister[j] = fParameter[i];
                    j++;
                }
            }

            return bResult;
        }

        /// <summary>
        /// writes the complette process parameter set, 
        /// all parameter must be present
        /// these parameter set will be used for the next process start
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        public bool WriteParameter(float[] fParameter)
        {
            bool bResult = false;

            // erst einmal realiseren
            bResult = WriteAdress(fParameter, _cReceiver, 20, 32);
            CheckCom(bResult);

            if (bResult)
            {
                // set the flag, the current work parameter will be read
                // by next write process
                float[] fValues;
                fValues = new float[1];
                fValues[0] = 1;

                // hack mit 52, aber es gibt keine Register mehr frei
                // variables Register ist ohne eine Threadsynhronisazion nicht
                // realisierbar.
                WriteAdress(fValues, _cReceiver, 52, 1);
            }

            return bResult;
        }

        /// <summary>
        /// Uploads one single parameter to the device,
        /// hack: index of the parameter is transfered via register 52 (see source)
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        protected bool WriteSingleParameter(float[] fParameter)
        {
            bool bResult = false;

            float[] fValues;

            // fParameter = index + value of the parameter

            fValues = new float[2];
            // fParameter[0] is the value and fParameter[1] the target register, truncated by the
            // cast. For example, {25.0f, 30.7f} writes 25.0 to register 30. fParameter needs at
            // least two entries, and the count of 1 covers only fValues[0].
            fValues[0] = fParameter[0];

            uint registerIndex;
            registerIndex = (uint)fParameter[1];

            //Hack: Lege die Registernummer auf die entsprechende Adresse
            bResult = WriteAdress(fValues, _cReceiver, registerIndex, 1);
            CheckCom(bResult);

            return bResult;
        }
        #endregion


        #region buffer read / write
        /// <summary>
        /// Read the computed calibration data of the devicestation.
        /// </summary>
        /// <returns></returns>
        public bool ReadCalibrationBuffer()
        {
            bool bResult = false;

            // set data to readable
            bResult = WriteDirect(0, Hr600Constants.WriteBufferCodeRegister);

            if (bResult == false) return bResult;

            //upload the buffer
            bResult = UploadBuffer(0, 8);

            if (bResult)
            {
                //copy parameters to the transfer array
                for (int i = 0; i < 8; i++)
                {
                    CalibrationRegister[i] = BufferUpload[i];
                }
            }

            return bResult;
        }

        /// <summary>
        /// Write the the calibration data of the devicestation.
        /// </summary>
        /// <param name="fValues"></param>
        /// <returns></returns>
        public bool WriteCalibrationBuffer(float[] fValues)
        {
            bool bResult = false;

            // set data to readable
            bResult = WriteDirect(0, Hr600Constants.WriteBufferCodeRegister);

            if (bResult == false) return bResult;

            bResult = DownloadBuffer(fValues, 0, 8);

            return bResult;
        }


        public float GetCalibrationOffest(byte cChannelNumber)
        {
            // Each channel holds an offset/amplify pair: channel 0 uses indices 0 and 1, channel 3
            // uses 6 and 7. Only channels 0 to 3 fit the 8 entries; channel 4 or higher throws
            // IndexOutOfRangeException. Values come from the last ReadCalibrationBuffer.
            int index = cChannelNumber * 2;
            return CalibrationRegister[index];
        }

        public float GetCalibrationAmplify(byte cChannelNumber)
        {
            int index = cChannelNumber * 2 + 1;
            return CalibrationRegister[index];

        }
        #endregion

        #region diagnose buffer read / write
        //copy to the special tranferarray
        /// <summary>
        /// Read the computed calibration data of the diagnose.
        /// </summary>
        /// <returns></returns>
        public bool ReadDiagnoseBuffer()
        {
            bool bResult = false;

            // set data to readable
            bResult = WriteDirect(0x02, Hr600Constants.WriteBufferCodeRegister);

            if (bResult == false) return bResult;

            // Selector 2 above picks the diagnose buffer; 20 values are read.
            bResult = UploadBuffer(0, 20);

            if (bResult)
            {
                //copy parameters to the transfer array
                for (int i = 0; i < 20; i++)
                {
                    DiagnoseRegister[i] = BufferUpload[i];
                }
            }

            return bResult;
        }

        /// <summary>
        /// Store the computed calibration data of the diagnose.
        /// </summary>
        /// <param name="fValues"></param>
        /// <returns></returns>
        public bool WriteDiagnoseBuffer(float[] fValues)
        {
            bool bResult = false;

            // set data to readable
            bResult = WriteDirect(0x02, Hr600Constants.WriteBufferCodeRegister);

            if (bResult == false) return bResult;

            bResult = DownloadBuffer(fValues, 0, 20);

            return bResult;
        }

        #endregion

        #region boost buffer read

        /// <summary>
        /// Read the computed calibration data of the boost parameter.
        /// </summary>
        /// <returns></returns>
        public bool ReadBoostBuffer()
        {
            bool bResult = false;

            // set data to readable
            bResult = WriteDirect(0x01, Hr600Constants.WriteBufferCodeRegister);

            if (bResult == false) return bResult;

            // Selector 1 above picks the boost buffer; 6 values are read.
            bResult = UploadBuffer(0, 6);

            if (bResult)
            {
                //copy parameters to the transfer array
                for (int i = 0; i < 6; i++)
                {
                    BoostRegister[i] = BufferUpload[i];
                }
            }

            return bResult;
        }
        #endregion

        #region firmware uploading
         /// <summary>
        /// reads the content of the intel-hexfile as string
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public string ReadFirmwareFileContent(string sFileName)
        {
            byte[] content;
            FileStream fileStream = null;

            int count, size, offset;

            try
            {
                fileStream = new FileStream(sFileName, 
                    FileMode.Open, 
                    FileAccess.Read);

                size = (int)fileStream.Length;

                content = new byte[size];
                offset = 0;

                //read the whole file
                while ((count = fileStream.Read(content, offset, size - offset)) > 0)
                    offset += count;
            }
            catch (Exception)
            {
                // Any failure to open or read gives an empty string. GetFileSignature then finds
                // no record and returns an empty signature.
                return string.Empty;
            }
            finally
            {
                if(fileStream != null)
                    fileStream.Close();
            }

            var ascii = new ASCIIEncoding();

            // Bytes above 0x7F decode to '?'; Intel-HEX files are plain ASCII text.
            return ascii.GetString(content);
       }

       /// <summary>
       /// extracts the signature 
       /// </summary>
       /// <param name="sContent"></param>
       /// <returns></returns>
       public string GetFileSignature(string sContent)
       {
           string result = string.Empty;

           // look for "linear address" start
           int offset = sContent.IndexOf(":020000021000EC");
               
           // search offset
           if (offset < 0)
           {
               return result;
           }
          
           // only content behind linear address block
            sContent = sContent.Substring(offset);

            //search data address
            offset = sContent.IndexOf(":10FFF000");

            // The cut text begins with the first record, so a match cannot sit at 0. The 32 hex
            // characters after the prefix become 16 ASCII characters. Fewer than 32 remaining
            // characters make Substring throw ArgumentOutOfRangeException.
            if (offset > 0)
            {
                offset += ":10FFF000".Length;
                result = sContent.Substring(offset, 32);
                result = HexString2Ascii(result);
            }
            
            return result;
       }

       /// <summary>
       /// determines the numeric version from string
       /// e.g. "MC-V1.0" returns 10 (1.0 * 10)
       /// error state is -1
       /// </summary>
       /// <param name="sSignatur"></param>
       /// <returns></returns>
       public int GetSignatureVersion(string sSignatur)
       {
           // error state
           if (string.IsNullOrEmpty(sSignatur))
               return -1;

           // The last four characters must be digits once dots are removed. For example, a
           // signature ending "12.5" returns 125. A signature shorter than four characters throws
           // ArgumentOutOfRangeException, and letters among the last four make Convert.ToInt32
           // throw FormatException.
           string value = sSignatur.Substring(sSignatur.Length - 4);
           return Convert.ToInt32(value.Replace(".", ""));

       }

       /// <summary>
       /// converts a string of hex digit pairs into an ascii string
       /// </summary>
       /// <param name="hex"></param>
       /// <returns></returns>
       public string HexString2Ascii(string hex)
       {
           // Each pair starting at an even index is one base-16 byte, so "4142" gives "AB". An odd
           // length makes the last Substring throw, and a non-hex pair throws FormatException.
           byte[] bytes = Enumerable.Range(0, hex.Length)
               .Where(x => x % 2 == 0)
               .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
               .ToArray();

           var ascii = new ASCIIEncoding();

           return ascii.GetString(bytes);
       }

       /// <summary>
       /// Chekcs if the file-signatur is from an USb-Device
       /// </summary>
       /// <param name="sSignatur"></param>
       /// <returns></returns>
       public bool HasUSBSignature(string sSignatur)
       {
            // error state
            if (string.IsNullOrEmpty(sSignatur))
                return false;

            // is it the usb-signature?
            if (sSignatur.IndexOf("USB") == -1)
            {
                return false;
            }
            return true;
       }

       public bool HasHR600Signature(string sSignatur)
       {
           // error state
           if (string.IsNullOrEmpty(sSignatur))
               return false;

           // is it the HR600-signature?
           if (sSignatur.IndexOf("HR600A") == -1)
           {
               return false;
           }
           return true;
       }

       /// <summary>
       /// Firmware uploadingprocedure for the hybridreworkstation.
       /// </summary>
       /// <param name="hwndSendTo">window-handle for the uploading progress-bar</param>
       /// <param name="sHexFileContent">string with the content of an Intel-Hex-File</param>
       /// <returns></returns>
        public virtual bool StartFirmwareUpdate(IntPtr hwndSendTo, string sHexFileContent)
        {
            bool bResult = false;  
            
            // Uses this instance's receiver byte, so every upload targets the station set at
            // construction or in InitHRDevice.
            bResult = base.StartFirmwareUpdate(hwndSendTo, sHexFileContent, _cReceiver);

            CheckCom(bResult);

            return bResult;
        }

        #endregion



        #region ReadDirect Write Direct FC 41+42
        /// <summary>
        /// Direct write the the Modbus register.
        /// </summary>
        /// <param name="fValue"></param>
        /// <param name="cCode"></param>
        /// <returns></returns>
        bool WriteDirect(float fValue, byte cCode)
        {
            bool bResult = false;

            // set data to readable
            bResult = base.WriteDirect(fValue, _cReceiver, cCode);

            CheckCom(bResult);

            return bResult;
        }

        /// <summary>
        /// Direct read the the Modbus register.
        /// </summary>
        /// <param name="fValues"></param>
        /// <param name="cCode"></param>
        /// <returns></returns>
        public bool ReadDirect(float[] fValues, byte cCode)
        {
            bool bResult = false;

            bResult = base.ReadDirect(fValues, _cReceiver, cCode);

            CheckCom(bResult);

            return bResult;
        }

        #endregion

        #region Äquivalenten der Hilfsmethoden der DLL
        private bool UploadBuffer(uint uiStartAddress, byte cDataLength)
        {
            // The length is capped at Hr600Constants.BufferLengthNum. Callers still copy their full count
            // out of BufferUpload, which has 80 entries.
            if (cDataLength > Hr600Constants.BufferLengthNum)
            {
                cDataLength = Hr600Constants.BufferLengthNum;
            }

            bool bResult = base.ReadBuffer(BufferUpload, _cReceiver, uiStartAddress, cDataLength);

            CheckCom(bResult);

            return bResult;
        }

        private bool DownloadBuffer(float[] fValues, uint uiStartAddress, byte cDataLength)
        {
            // Same cap for writes: entries of fValues past the capped length are not sent.
            if (cDataLength > Hr600Constants.BufferLengthNum)
            {
                cDataLength = Hr600Constants.BufferLengthNum;
            }

            bool bResult = base.WriteBuffer(fValues, _cReceiver, uiStartAddress, cDataLength);

            CheckCom(bResult);

            return bResult;
        }
        #endregion


        public bool ReadEvents()
        {
            bool bResult = false;

            float[] fEvents = new float[1];

            // Event flags arrive as float bits, like the status word. The read result is not
            // checked before decoding; if fEvents is left untouched, the value is 0 and no event
            // fires.
            bResult = ReadDirect(fEvents, Hr600Constants.ReadEventRegister);

            byte[] bytes = BitConverter.GetBytes(fEvents[0]);
            uint value = BitConverter.ToUInt32(bytes, 0);

            // Several flags can be set in one read, and each raises its own event. The order is
            // fixed: head, pipette, soldering vacuum, placer vacuum.
            if ((value & BitCoded.HeadUpEvent) > 0)
                RaiseHeadPositionTopEvent();

            if ((value & BitCoded.HeadDownEvent) > 0)
                RaiseHeadPositionBottomEvent();

            if ((value & BitCoded.PipUpEvent) > 0)
                RaisePipettePositionTopEvent();

            if ((value & BitCoded.PipDownEvent) > 0)
                RaisePipettePositionBottomEvent();

            if ((value & BitCoded.VacSlonEvent) > 0)
                RaiseSolderVacOnEvent();

            if ((value & BitCoded.VacSloffEvent) > 0)
                RaiseSolderVacOffEvent();
            
            if ((value & BitCoded.VacPlonEvent) > 0)
                RaisePlacerVacOnEvent();

            if ((value & BitCoded.VacPloffEvent) > 0)
                RaisePlacerVacOffEvent();

            return bResult;
        }

        void RaiseSolderVacOnEvent()
        {
            if (VacuumChangedEvent != null)
            {
                // Handlers run synchronously on the thread that called ReadEvents.
                var e = new VavuumChangeEventArgs((byte)VavuumChangeEventArgs.VacNr.Solder, true);
                VacuumChangedEvent(this, e);
            }
        }

        void RaiseSolderVacOffEvent()
        {
            if (VacuumChangedEvent != null)
            {
                var e = new VavuumChangeEventArgs((byte)VavuumChangeEventArgs.VacNr.Solder, false);
                VacuumChangedEvent(this, e);
            }
        
        }

        void RaisePlacerVacOnEvent()
        {
            if (VacuumChangedEvent != null)
            {
                var e = new VavuumChangeEventArgs((byte)VavuumChangeEventArgs.VacNr.Placer, true);
                VacuumChangedEvent(this, e);
            }
        }

        void RaisePlacerVacOffEvent()
        {
            if (VacuumChangedEvent != null)
            {
                var e = new VavuumChangeEventArgs((byte)VavuumChangeEventArgs.VacNr.Placer, false);
                VacuumChangedEvent(this, e);
            }
        
        }
        void RaiseHeadPositionTopEvent()
        {
            if (HeadStateEvent != null)
            {
                var e = new HeadChangeEventArgs((byte)HeadChangeEventArgs.HeadState.Top);
                HeadStateEvent(this, e);
            }
        }
        void RaiseHeadPositionBottomEvent()
        {
            if (HeadStateEvent != null)
            {
                var e = new HeadChangeEventArgs((byte)HeadChangeEventArgs.HeadState.Bot);
                HeadStateEvent(this, e);
            }
        }
        void RaisePipettePositionTopEvent()
        {
            if (PipetteStateEvent != null)
            {
                // Pipette events reuse HeadChangeEventArgs with HeadPosition values.
                var e = new HeadChangeEventArgs((byte)HeadChangeEventArgs.HeadState.Top);
                PipetteStateEvent(this, e);
            }
        }
        void RaisePipettePositionBottomEvent()
        {
            if (PipetteStateEvent != null)
            {
                var e = new HeadChangeEventArgs((byte)HeadChangeEventArgs.HeadState.Bot);
                PipetteStateEvent(this, e);
            }
        }
    }
}
