using System;

namespace Pridanex.Modbus.Devices.Constants
{
    /// <summary>
    /// Bit masks for the 32-bit status word and, in the EVENTS region, for the event word. The
    /// event masks reuse the low bits, so HeadUpEvent equals UstrBlock; test each mask only against
    /// the word it belongs to.
    /// </summary>
    public static class BitCoded
    {
        #region Diagnose

        /// <summary>
        /// WriteStatusRegister reads UstrBlock, OstrBlock, FanBlock, TablSens, HtopSwon, HbotSwon,
        /// LaserSwon, VacSwon, VaswSwon and AirSwon. The other diagnose bits have no effect there.
        /// </summary>
        public const uint UstrBlock = 0x00000001;
        public const uint OstrBlock = 0x00000002;
        public const uint FanBlock = 0x00000004;
        public const uint HeadUp = 0x00000008;
        public const uint HeadDown = 0x00000010;
        public const uint PipUp = 0x00000020;
        public const uint TablSens = 0x00000040;
        public const uint HtopSwon = 0x00000080;
        public const uint HbotSwon = 0x00000100;
        public const uint CompSwon = 0x00000200;
        public const uint LaserSwon = 0x00000400;
        /// <summary>
        /// VacSwon set turns vacuum 1 on regardless of VaswSwon. VaswSwon turns vacuum 2 on only
        /// while VacSwon is clear.
        /// </summary>
        public const uint VacSwon = 0x00000800;
        public const uint VaswSwon = 0x00001000;
        public const uint AirSwon = 0x00002000;
        public const uint MotSwon = 0x00004000;
        public const uint PipDwon = 0x00008000;

        #endregion Diagnose

        #region STATUS HR Running

        //ProcessZones TI1 TI2 TI3 TI4 binary values
        public const uint ProcessZ1 = 0x00010000;

        /// <summary>
        /// Each zone mask is the next bit up, so the four zones occupy bits 16 to 19.
        /// </summary>
        public const uint ProcessZ2 = 0x00020000;
        public const uint ProcessZ3 = 0x00040000;
        public const uint ProcessZ4 = 0x00080000;

        #endregion STATUS HR Running

        #region EVENTS

        // EVENTS
        public const uint HeadUpEvent = 0x00000001;

        public const uint HeadDownEvent = 0x00000002;
        public const uint PipUpEvent = 0x00000004;
        public const uint PipDownEvent = 0x00000008;
        /// <summary>
        /// Same value as 0x10; the extra leading zeros change nothing.
        /// </summary>
        public const uint VacSlonEvent = 0x0000000010;
        public const uint VacSloffEvent = 0x0000000020;
        public const uint VacPlonEvent = 0x0000000040;
        public const uint VacPloffEvent = 0x0000000080;

        #endregion EVENTS
    }

    /// <summary>
    /// Register layout, register sizes and firmware HEX markers for the HR600 interface.
    /// </summary>
    public static class Hr600Constants
    {
        /// <summary>
        /// Offset for firmware test's Speicheroffset
        /// </summary>
        public enum DataRegister
        {
            /// <summary>
            /// Members after this one are numbered implicitly, so inserting one shifts every later
            /// address. The order matches cases 0 to 23 of HR600Simulation.GetIoRegisterAt.
            /// </summary>
            AdrFirmware = 0,
            AdrSerialNumber,
            AdrOperatingTimeDev,
            AdrOperatingTimeRad,

            AdrHrState,
            AdrDeviceMode,

            AdrHrFan,
            AdrLight1,
            AdrLight2,
            AdrLightRpc,
            AdrMotorHead,
            AdrMotorPip,

            AdrValidTemp,
            AdrValidCorrect,

            AdrTempIrs,
            AdrTempTe1,
            AdrTempTe2,
            AdrTempTe3,
            AdrTempIntern,
            AdrVoltIrs,

            AdrCurrentSensor,
            AdrCurrentHeadPos,
            AdrCurrentAdapter,
            AdrProfilId,

            /// <summary>
            /// Fixed at 52, one past the last register (51) that GetIoRegisterAt maps. The
            /// simulation reads 0 here.
            /// </summary>
            AdrSaveParams = 52
        } // Enum Param_Adr

        /// <summary>
        /// Register sizes
        /// </summary>
        public const byte VersionNumber = 2;         // 0x02
        public const byte HrstateNumber = 10;        // 0x0A
        public const byte MeasureNumber = 8;         // 0x08
        /// <summary>
        /// WriteParameter consumes exactly this many values, filling registers 20 to 51.
        /// </summary>
        public const byte ParameterNumber = 32;      // 0x20
        public const byte StatusregReadnumber = 20;  // 0x14

        /// <summary>
        /// Indexes 52 to 60 have no case in GetIoRegisterAt and read as 0 in the simulation.
        /// </summary>
        public const byte IoAdressNumber = 61;       // 0x3d
        public const byte BufferLengthNum = 80;      // 0x50

        /// <summary>
        /// WriteCalibrationBuffer steps by two over this count, so 8 values form 4 offset/gain
        /// pairs.
        /// </summary>
        public const byte CalAdressNumber = 8;       // 0x08
        /// <summary>
        /// WriteDiagnoseBuffer copies this many values, so its input must hold at least 20.
        /// </summary>
        public const byte DiagnoseAdressNumber = 20; // 0x14
        public const byte BoostAdressNumber = 6;     // 0x06

        // Modbus Buffer
        public const byte CalValueBuffer = 0;
        public const byte BoostValueBuffer = 1;
        public const byte DiagnoseValueBuffer = 2;
        public const byte WriteBufferCodeRegister = 77; //0x4d

        /// <summary>
        /// Intel HEX line prefix searched by GetFileSignature. The 32 hex digits after it are taken
        /// as the signature.
        /// </summary>
        public const string SignatureStart = ":10FFF000";
        /// <summary>
        /// The signature search starts at the first occurrence of this record. Content without it
        /// yields an empty signature.
        /// </summary>
        public const string SegmentChange = ":020000021000EC";
        /// <summary>
        /// Matched ordinally and case-sensitively anywhere in the decoded signature.
        /// </summary>
        public const string Hr600Signature = "HR600A";
        public const string UsbSignature = "USB";

        /// <summary>
        /// Equals the 32 hex digits GetFileSignature takes, but that method uses its own literal
        /// 32. Changing this value alone changes nothing there.
        /// </summary>
        public const int TextsizeSig = 32;

        /// <summary>
        /// buzzer adjustment adress in function register 74 
        /// </summary>
        public const byte WriteBuzzerRegister = 74;  // 0x4a

        /// <summary>
        /// read event adress in function register 41
        /// </summary>
        public const byte ReadEventRegister = 41; // 0x29

        //******************************************************************
        // Koppelaufforderung der Fuktionregister für Statemachineabschaltung

        #region Modes

        /// <summary>
        /// Startmodus 100 30.03.2021
        /// 3
        /// </summary>
        public const byte ModeStartSolderProcess = 100;    // 0x64

        /// <summary>
        /// Startmodus 110 30.03.2021
        /// 13
        /// </summary>
        public const byte ModeStartDesolderProcess = 110;  // 0x6e

        /// <summary>
        /// Breakmodus 08 30.03.2021
        /// 11
        /// </summary>
        public const byte ModeBreakSolderProcess = 8;      // 0x08

        #endregion Modes

        /// <summary>
        /// Default cal Wert für Initialisierung
        /// </summary>
        public const float DefaultCalVal = 1.0f;
    }

    /// <summary>
    /// Hinzufügen: Neue HR600 Konstanten
    /// Hard- und Softwarespezifikation GUI 1500-0126/S02 -> 0127/S03
    /// </summary>
    public static class VirtualHr600Constants
    {
        #region Device Artributs

        /// <summary>
        /// PCB sensor type
        /// </summary>
        public const float FirmwareVersion = 1.55f;

        /// <summary>
        /// Starting serial number of PCB
        /// </summary>
        public const float SerialNumber = 1001f;

        /// <summary>
        /// working hour counter
        /// </summary>
        public const float WorkHourCounter = 620f;

        /// <summary>
        /// Startvalue heater hour counter
        /// </summary>
        public const float HeaterHourCounter = 300f;

        /// <summary>
        /// Startvalue sensor temperature
        /// </summary>
        public const float StartSensorTemp = 25.0f;

        /// <summary>
        /// Startvalue sensor correct factor
        /// </summary>
        public const float SensorCorrectFactor = 1.0f;

        /// <summary>
        /// Startwert ostrtemperatur auf 45 Grad, Höfliche wäre wie es in der Spezifikation steath 23 Grad
        /// </summary>
        public const float StartOstrTemp = 45f;

        /// <summary>
        /// Startvalue interior temperature
        /// </summary>
        public const float StartInteriorTemp = 23.0f;

        /// <summary>
        /// Startvalue LaM_fan_parm_fan_speed
        /// </summary>
        public const float StartFanSpeed = 0f;

        /// <summary>
        /// Startvalue Licht parameter 
        /// </summary>
        public const float StartLightValue = 0f;

        #endregion Device Artributs

        #region Modes

        /// <summary>
        /// override active (CHECK PIP UP)
        /// 
        /// CHECK PIP UP statt PIP POS ACTIVE
        /// </summary>
        public const int MODE_FORCE_PIP_UP = 0;

        /// <summary>
        /// ref pip up
        /// </summary>
        public const int MODE_REFPIP_UP = 1;

        /// <summary>
        /// ref head up
        /// </summary>
        public const int MODE_REFHEAD_UP = 2;

        /// <summary>
        /// last mode standby
        /// </summary>
        public const int MODE_STANDBY = 3;

        /// <summary>
        /// last mode solder my own used
        /// </summary>
        public const int MODE_SOLDER_START = 4;

        /// <summary>
        /// last mode move down
        /// </summary>
        public const int MODE_MOTOR_DOWN = 5;

        /// <summary>
        /// start solder process
        /// </summary>
        public const int MODE_SOLDER = 6;

        /// <summary>
        /// start desolder process not used
        /// </summary>
        public const int MODE_DESOLDER = 7;

        /// <summary>
        /// break solder process
        /// </summary>
        public const int MODE_SOLDER_BREAK = 8;

        /// <summary>
        /// stop solder process
        /// </summary>
        public const int MODE_SOLDER_STOP = 9;

        /// <summary>
        /// last mode move up
        /// </summary>
        public const int MODE_MOTOR_UP = 10;

        /// <summary>
        /// last mode pipette up
        /// </summary>
        public const int MODE_PIPETTE_UP = 11;

        /// <summary>
        /// last mode safety
        /// </summary>
        public const int MODE_SAFETY = 12;

        /// <summary>
        /// last mode stand by
        /// </summary>
        public const int MODE_STAND = 13;

        /// <summary>
        /// last mode error
        /// </summary>
        public const int MODE_ERROR = 14;

        /// <summary>
        /// last mode startup
        /// </summary>
        public const int MODE_STARTUP = 15;

        /// <summary>
        /// Pipettentestmodus
        /// </summary>
        public const int CHECK_PIP_UP = 16;

        /// <summary>
        /// start solder process
        /// </summary>
        public const int MODE_START_SOLDER = 100;

        /// <summary>
        /// start desolder process
        /// </summary>
        public const int MODE_START_DESOLDER = 110;

        #endregion Modes

        #region Work profiles

        public const int SOLDER_PROFIL = 0;

        public const int DESOLDER_PROFIL = 1;

        #endregion Work profiles

        #region Errormodes

        /// <summary>
        /// motors up in upper limit
        /// </summary>
        public const int MODE_ERROR_0 = 0;

        /// <summary>
        /// ref pip upper limit
        /// </summary>
        public const int MODE_ERROR_1 = 1;

        /// <summary>
        /// check pip up
        /// </summary>
        public const int MODE_ERROR_2 = 2;

        /// <summary>
        /// ref head upper limit
        /// </summary>
        public const int MODE_ERROR_3 = 3;

        /// <summary>
        /// motor down lower limit
        /// </summary>
        public const int MODE_ERROR_5 = 5;

        /// <summary>
        /// motor up upper limit
        /// </summary>
        public const int MODE_ERROR_6 = 6;

        /// <summary>
        /// Ueberstrom im Tischmotor
        /// </summary>
        public const int MODE_ERROR_9 = 9;

        /// <summary>
        /// no error
        /// </summary>
        public const int MODE_NOERROR = 10;

        #endregion Errormodes

        #region Process zones

        /// <summary>
        /// drei uebliche Zonen für WR Lot und Profile
        /// plus eine geregelte für den Vollstop
        /// </summary>
        public const int PROCESS_ZONES = 4;

        /// <summary>
        /// Zero-based zone indexes. The matching BitCoded.ProcessZ mask is 1 &lt;&lt; (16 + index),
        /// so TI3 (2) pairs with 0x00040000.
        /// </summary>
        public const int PROCESS_ZONES_TI1 = 0;
        public const int PROCESS_ZONES_TI2 = 1;
        public const int PROCESS_ZONES_TI3 = 2;
        public const int PROCESS_ZONES_TI4 = 3;

        #endregion Process zones

        #region Head positions

        /// <summary>
        /// unbekannt (stop)
        /// </summary>
        public const int HEAD_END_POS0 = 0;

        /// <summary>
        /// end position COM 1 cm
        /// </summary>
        public const int HEAD_END_POS1 = 1;

        /// <summary>
        /// end position COM 3 cm
        /// </summary>
        public const int HEAD_END_POS2 = 2;

        /// <summary>
        /// end position UKG
        /// </summary>
        public const int HEAD_END_POS3 = 3;

        /// <summary>
        /// end position QFP 2,4 cm
        /// </summary>
        public const int HEAD_END_POS4 = 4;

        /// <summary>
        /// end position QFP 3,4cm
        /// </summary>
        public const int HEAD_END_POS5 = 5;

        /// <summary>
        /// end position QFP 2cm
        /// </summary>
        public const int HEAD_END_POS6 = 6;

        /// <summary>
        /// head go up
        /// </summary>
        public const int HEAD_RUN_GOUP = 10;

        /// <summary>
        /// head run up
        /// </summary>
        public const int HEAD_RUN_UP = 1;

        /// <summary>
        /// head run down
        /// </summary>
        public const int HEAD_RUN_DOWN = 2;

        /// <summary>
        /// head run reverse
        /// </summary>
        public const int HEAD_RUN_REVERS = 3;

        /// <summary>
        /// head stop
        /// </summary>
        public const int HEAD_RUN_MID = 4;

        #endregion Head positions

        #region PCB modes

        public const int DRIVE_MODE_HEAD = 1;

        public const int DRIVE_MODE_PIP = 2;

        #endregion PCB modes
    }
}
