using System;
using RentaNex;

namespace Pridanex.Modbus.Devices.ComInterface
{
    /// <summary>
    /// Liste der Aufrufe & Aufgaben für die externe / schnittstellen
    /// Anwendung via MBD Bridge
    /// </summary>
    public interface IHR600MbiInterface
    {
        /// <summary>
        /// Variable register Inhalt lesen
        /// In Anlehnung an statisten Gui Register Text, daher muss die Anordnung in diesem
        /// Gehäuse in der Liste der Drivermeldungen erfolgen
        /// </summary>
        /// <param name="index">Register Index</param>
        /// <returns>Variablemuntdend wer clas Geräteentnommen wird</returns>
        float GetIoRegisterAt(uint index);

        /// <summary>
        /// Das Diagnose Register enthält überlicherweise Status Werte
        /// </summary>
        /// <param name="index">Register Index</param>
        /// <returns>texst Regsiter Index</returns>
        float GetDiagnoseRegisterAt(uint index);

        /// <summary>
        /// Das Register kann BOOST Werte enhalten
        /// </summary>
        /// <param name="index">Register Index</param>
        /// <returns>Eintrag Regsiter Index</returns>
        float GetBoostRegisterAt(uint index);

        #region Device communication

        /// <summary>
        /// Initializieren der Komunikation, per IP oder Virtuell
        /// STM Chip hat USB Mode für Firmware Update
        /// 22.04.2021 Schnittstelle nun auch für OTG Anbindung und WiFi
        /// </summary>
        /// <param name="sSerialNumber"></param>
        /// <param name="receiver">Kommunikationskanal</param>
        void InitHRDevice(string sSerialNumber, byte receiver);

        /// <summary>
        /// Treiber neu starten
        /// </summary>
        void ReInItialize();

        /// <summary>
        /// finde verfügbare USB Module an Computer
        /// Voraussetzung ist, dass die Geräte einen STM Chip besitzen
        /// </summary>
        /// <returns>Anzahl der gefundenen Geräte</returns>
        uint ReadFTDIDeviceList();

        /// <summary>
        /// Test der gefundenen Geräte Auflistung auf Anzahl
        /// </summary>
        /// <param name="nIndex">index</param>
        /// <param name="sDescription">Placeholder des Geräts</param>
        /// <param name="sSerialNumber">Seriennummer des Geräts</param>
        /// <param name="sTyp">Typ des emulierten Geräts</param>
        void GetDeviceInfoByListIndex(uint nIndex, ref string sDescription, ref string sSerialNumber, ref string sTyp);

        /// <summary>
        /// Close the connection. HR600Simulation has nothing to release and always returns true, so
        /// a failing close never occurs against it.
        /// </summary>
        bool Close();

        /// <summary>
        /// Communication check. HR600Simulation ignores bResult and returns true for either value,
        /// so code paths that react to a failed check only run against a real device.
        /// </summary>
        bool CheckCom(bool bResult);

        /// <summary>
        /// HR600Simulation always returns false here. Error handling that depends on this flag
        /// stays idle while the simulation is in use.
        /// </summary>
        bool IsComError();

        /// <summary>
        /// HR600Simulation always returns 0, before and after ResetComErrors.
        /// </summary>
        uint GetCommunicationErrorCode();

        /// <summary>
        /// HR600Simulation ignores the flag; nothing it does depends on it.
        /// </summary>
        void SetCloseComeFlag(bool close);

        /// <summary>
        /// Clears stored communication errors. HR600Simulation stores none, so this is a no-op
        /// there.
        /// </summary>
        void ResetComErrors();

        #endregion Device communication

        #region Measured Values

        /// <summary>
        /// Versionsnummer des internen HR Chips
        /// wird für Firmware Update benötigt
        /// mit V1.5x verändert sich die Serialnummer
        /// </summary>
        /// <returns></returns>
        bool ReadVersion();

        /// <summary>
        /// Geräteseriennummer einstellen
        /// </summary>
        /// <returns></returns>
        bool WriteSerialNumber(float[] fSerialNumber);

        /// <summary>
        /// Messung im Modul anstossen
        /// </summary>
        /// <returns></returns>
        bool ReadMeasure();

        /// <summary>
        /// Kalibrierung der Temperaturmessung einstellen
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        bool SetCalibrationValue(float[] fParameter);

        /// <summary>
        /// Abfrage ob Temperaturmessung kalibriert ist
        /// </summary>
        /// <returns></returns>
        bool IsTempCalibrated();

        #endregion Measured Values

        #region State

        /// <summary>
        /// Abfrage State Registers
        /// </summary>
        /// <returns></returns>
        bool ReadState();

        /// <summary>
        /// Zustandschreiben der StateRegister
        /// </summary>
        /// <param name="nStatus">Wert zum schreiben</param>
        /// <returns></returns>
        bool WriteStatusRegister(uint nStatus);

        /// <summary>
        /// Abfrage ob der Kopf hoch fährt
        /// </summary>
        /// <returns>true if alive</returns>
        bool IsHeadRunningUp();

        /// <summary>
        /// Abfrage ob der Kopf runter fährt
        /// </summary>
        /// <returns>true if alive</returns>
        bool IsHeadRunningDown();

        /// <summary>
        /// Abfrage ob das Pipette hoch fährt
        /// </summary>
        /// <returns>true if alive</returns>
        bool IsPipRunningUp();

        /// <summary>
        /// Abfrage ob das Pipette runter fährt
        /// </summary>
        /// <returns>true if alive</returns>
        bool IsPipRunningDown();

        /// <summary>
        /// Abfrage ob die Untersteinheitblockiert ist
        /// </summary>
        /// <returns></returns>
        bool IsUstrBlocked();

        /// <summary>
        /// Untersteinheitblockierung toggeln
        /// </summary>
        /// <returns></returns>
        bool ToggleUstrBlocking();

        /// <summary>
        /// Abfrage ob die Obersteinheitfreigegeben ist
        /// </summary>
        /// <returns></returns>
        bool IsOstrBlocked();

        /// <summary>
        /// Obersteinheitblockierung toggeln
        /// </summary>
        /// <returns></returns>
        bool ToggleOstrBlocking();

        /// <summary>
        /// Abfrage ob die Luftblockiert ist
        /// </summary>
        /// <returns></returns>
        bool IsFanBlocked();

        /// <summary>
        /// Toggleluftblockierung
        /// </summary>
        /// <returns></returns>
        bool ToggleFanBlocking();



        /// <summary>
        /// Abarbeiten Vacoom 0 Aufforderung
        /// </summary>
        /// <returns></returns>
        bool IsVacuum0On();

        /// <summary>
        /// Toggle1Vacoom 0 switch
        /// </summary>
        /// <returns></returns>
        bool ToggleVacuum0State();


        /// <summary>
        /// Vacoom 0 switch off
        /// </summary>
        /// <returns></returns>
        bool SwitchOffVacuum0State();


        /// <summary>
        /// Vacoom 0 switch on
        /// </summary>
        /// <returns></returns>
        bool SwitchOnVacuum0State();


        /// <summary>
        /// Abarbeiten Vacoom 0 Aufforderung
        /// </summary>
        /// <returns></returns>
        bool IsVacuum1On();

        /// <summary>
        /// Vacoom 1 switch off
        /// </summary>
        /// <returns></returns>
        bool SwitchOffVacuum1State();


        /// <summary>
        /// Vacoom 1 switch on
        /// </summary>
        /// <returns></returns>
        bool SwitchOnVacuum1State();

        /// <summary>
        /// Toggle1Vacoom 1 switch
        /// </summary>
        /// <returns></returns>
        bool ToggleVacuum1State();

        /// <summary>
        /// Abfrage ob die Laserswitch an ist
        /// </summary>
        /// <returns></returns>

        bool IsLaserSwitchOn();

        /// <summary>
        /// Togglelaserstate
        /// </summary>
        /// <returns></returns>
        bool ToggleLaserState();

        /// <summary>
        /// Air-cool switch state. In HR600Simulation it reflects whichever ran last: the AirSwon
        /// bit of a status write, or one of the air-cool switch calls.
        /// </summary>
        bool IsAirCoolSwitchOn();
        /// <summary>
        /// Flips the air-cool switch and leaves fan blocking alone. SwitchOnAirCoolAndFan is the
        /// call that changes both.
        /// </summary>
        bool ToggleAirCoolSwitch();
        /// <summary>
        /// Abarbeiten Tischmotorenstift
        /// </summary>
        /// <returns></returns>
        bool GetMotorSwitchState();

        /// <summary>
        /// Abfrage ob Tischsensor an ist
        /// </summary>
        /// <returns></returns>
        bool IsTableSensor();

        /// <summary>
        /// Abfrage ob Kopf oben Endposition ist
        /// </summary>
        /// <returns></returns>
        bool IsHeadTopEndPos();

        /// <summary>
        /// Abfrage ob Kopf unten Endposition ist
        /// </summary>
        /// <returns></returns>
        bool IsHeadBotEndPos();

        /// <summary>
        /// Abfrage ob Komponentengriper unten ist
        /// </summary>
        /// <returns></returns>
        bool IsComponentGriperEndPos();

        /// <summary>
        /// Schreiben der Betriebszeit des Geräts
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        bool WriteDeviceOperatingTime(float[] fParameter);

        /// <summary>
        /// Schreiben der Betriebszeit des Heizung
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        bool WriteRadiatorOperatingTime(float[] fParameter);

        /// <summary>
        /// Schreiben des Gerätemodus
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        bool WriteDeviceModus(float[] fParameter);

        /// <summary>
        /// Schreiben der Hybridlüftergeschwindigkeit
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        bool WriteHybridFanSpeed(float[] fParameter);

        /// <summary>
        /// Schreiben der Lichteigenschaften light 1
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        bool WriteLight1Brightness(float[] fParameter);

        /// <summary>
        /// Schreiben der Lichteigenschaften light 2
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        bool WriteLight2Brightness(float[] fParameter);

        /// <summary>
        /// Schreiben der Lichteigenschaften light RPC
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        bool WriteLightRPCBrightness(float[] fParameter);

        /// <summary>
        /// Schreiben der Kopfmotoreigenschaften
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        bool WriteHeadMotor(float[] fParameter);

        /// <summary>
        /// Schreiben der Kopfmotoreigenschaften
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        bool WritePipMotor(float[] fParameter);

        /// <summary>
        /// Set the air-cool switch to a fixed state. Calling either one twice has the same effect
        /// as calling it once, unlike ToggleAirCoolSwitch, whose result depends on the current
        /// state.
        /// </summary>
        bool SwitchOnAirCoolSwitch();
        bool SwitchOffAirCoolSwitch();

        /// <summary>
        /// Turns air cool on and clears fan blocking in one call, so IsFanBlocked reads false
        /// afterwards. To change only one of the two, use SwitchOnAirCoolSwitch or SwitchOnFan.
        /// </summary>
        bool SwitchOnAirCoolAndFan();
        /// <summary>
        /// Only clears fan blocking; the air-cool switch keeps its state. No call here blocks the
        /// fan directly; that takes ToggleFanBlocking or a status write with FanBlock set.
        /// </summary>
        bool SwitchOnFan();
        #endregion State Setting and Parameter

        #region Handling of setting and values

        /// <summary>
        /// Lesen der PCB Events Zonenstatus
        /// </summary>
        /// <returns></returns>
        bool ReadEvents();

        /// <summary>
        /// Abfrage ob Zone1 verarbeitet wird
        /// </summary>
        /// <returns></returns>
        bool IsInProcessZoneT1();

        /// <summary>
        /// Abfrage ob Zone2 verarbeitet wird
        /// </summary>
        /// <returns></returns>
        bool IsInProcessZoneT2();

        /// <summary>
        /// Abfrage ob Zone3 verarbeitet wird
        /// </summary>
        /// <returns></returns>
        bool IsInProcessZoneT3();

        /// <summary>
        /// Abfrage ob Zone4 verarbeitet wird
        /// </summary>
        /// <returns></returns>
        bool IsInProcessZoneT4();

        /// <summary>
        /// Lesen der Arbeitsparameter / Setting
        /// </summary>
        /// <returns></returns>
        bool ReadParameter();

        /// <summary>
        /// Schreiben der Arbeitsparameter / Setting
        /// </summary>
        /// <param name="fParameter"></param>
        /// <returns></returns>
        bool WriteParameter(float[] fParameter);

        /// <summary>
        /// Buzzer einschalten
        /// </summary>
        /// <returns></returns>
        bool BeepBuzzer();

        /// <summary>
        /// Lötvorgangstarten
        /// </summary>
        /// <returns></returns>
        bool StartSolderProcess();

        /// <summary>
        /// Entlötvorgangstarten
        /// </summary>
        /// <returns></returns>
        bool StartDesolderProcess();

        /// <summary>
        /// Lötvorgangunterbrechen
        /// </summary>
        /// <returns></returns>
        bool BreakSolderProcess();

        /// <summary>
        /// Lesen des ADC Kalibrationsbuffers
        /// </summary>
        /// <returns></returns>
        bool ReadCalibrationBuffer();

        /// <summary>
        /// Schreiben des ADC Kalibrationsbuffers
        /// </summary>
        /// <param name="fValues"></param>
        /// <returns></returns>
        bool WriteCalibrationBuffer(float[] fValues);

        /// <summary>
        /// lese Offsetwert für Kalibrierung
        /// </summary>
        /// <param name="cChannelNumber">Kanalnummer</param>
        /// <returns></returns>
        float GetCalibrationOffest(byte cChannelNumber);

        /// <summary>
        /// lese Verstärkungswert für Kalibrierung
        /// </summary>
        /// <param name="cChannelNumber">Kanalnummer</param>
        /// <returns></returns>
        float GetCalibrationAmplify(byte cChannelNumber);

        /// <summary>
        /// Diagnosebuffer lesen
        /// </summary>
        /// <returns></returns>
        bool ReadDiagnoseBuffer();

        /// <summary>
        /// Diagnosebuffer schreiben
        /// </summary>
        /// <param name="fValues"></param>
        /// <returns></returns>
        bool WriteDiagnoseBuffer(float[] fValues);

        /// <summary>
        /// Boostbuffer lesen
        /// </summary>
        /// <returns></returns>
        bool ReadBoostBuffer();

        #endregion Handling of setting and values

        #region Handling of firmware (update)

        /// <summary>
        /// Lesen der spezifizierten HEX Datei
        /// Rückgabe file content as string
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        string ReadFirmwareFileContent(string sFileName);

        /// <summary>
        /// trim out 32 bytes with text signature
        /// </summary>
        /// <param name="sContent">file content as string</param>
        /// <returns>32 bytes</returns>
        string GetFileSignature(string sContent);

        /// <summary>
        /// Hexa-dezimale Darstellung in ASCII wandeln
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        string HexString2Ascii(string hex);

        /// <summary>
        /// Die Signatur der Firmware liefert letztlich die Version
        /// Wobei im laufe der Zeit noch USB hinzukam
        /// Um nun noch die definierte Signatur auszuwerten, wird hier schlussendlich
        /// ein int zurück geliefert
        /// </summary>
        /// <param name="sSignatur"></param>
        /// <returns></returns>
        int GetSignatureVersion(string sSignatur);

        /// <summary>
        /// für Firmware kann der MBD Datenstrom mit absoluter Modus Änderung erfolgen
        /// </summary>
        /// <param name="sSignatur"></param>
        /// <returns></returns>
        bool HasUSBSignature(string sSignatur);

        /// <summary>
        /// Wenn es sich um eine HR600 Firmware handelt kann die Locking Variante verwendet werden
        /// </summary>
        /// <param name="sSignatur"></param>
        /// <returns></returns>
        bool HasHR600Signature(string sSignatur);

        /// <summary>
        /// Mit der Initializierung beginnt das Updateverfahren
        /// </summary>
        /// <param name="hwndSendTo"></param>
        /// <param name="sHexFile"></param>
        /// <returns></returns>
        bool StartFirmwareUpdate(IntPtr hwndSendTo, string sHexFile);
        #endregion Handling of firmware

        #region events

        /// <summary>
        /// Aufreten eines Vakuumstatus event
        /// </summary>
        event VacuumStateChangedHandler VacuumChangedEvent;

        /// <summary>
        /// Aufreten eines head Wechsel Events
        /// </summary>
        event HeadStateHandler HeadStateEvent;

        /// <summary>
        /// Aufreten eines pipette event
        /// </summary>
        event PipetteStateHandler PipetteStateEvent;

        #endregion events
    }

    /// <summary>
    /// Delegieren einmal zum Eingangsschema und als Abstraktionsschnittstelle zur Driveranbindung
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void VacuumStateChangedHandler(object sender, VavuumChangeEventArgs e);

    /// <summary>
    /// Delegieren einmal zum Eingangsschema und als Abstraktionsschnittstelle zur Driveranbindung
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void HeadStateHandler(object sender, HeadChangeEventArgs e);

    /// <summary>
    /// Delegieren einmal zum Eingangsschema und als Abstraktionsschnittstelle zur Driveranbindung
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void PipetteStateHandler(object sender, HeadChangeEventArgs e);
}
