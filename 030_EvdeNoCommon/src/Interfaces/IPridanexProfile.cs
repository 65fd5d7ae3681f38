using System;
using System.ComponentModel;
using EvdeNo.Common.Enums;

namespace EvdeNo.Common.Interfaces
{
    /// <summary>
    /// Das Interface IPridanexProfile stellt die nicht vom Profilverwalter verwalteten Felder eines Profils sowie spezielle Methoden des Profils dar.
    /// </summary>
    public interface IPridanexProfile
    {
        /// <summary>
        /// Name des Profils.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// GUID des Profils.
        /// </summary>
        string Guid { get; set; }

        /// <summary>
        /// Der Kalibrierwert.
        /// </summary>
        long CalibrationValue { get; set; }

        /// <summary>
        /// Der Thumbnail.
        /// </summary>
        long ImageID { get; set; }

        /// <summary>
        /// Das Bild-Dokument.
        /// </summary>
        IPridanexDocument Image { get; }

        /// <summary>
        /// Der Dokument ID des Manuals.
        /// </summary>
        long DocID { get; set; }

        /// <summary>
        /// Typ des DeviceProfils (IR1, IR2, System3, etc.).
        /// </summary>
        long DeviceType { get; set; }

        /// <summary>
        /// Zeit der Phase 1.
        /// </summary>
        long Time1 { get; set; }

        /// <summary>
        /// Zeit der Phase 2.
        /// </summary>
        long Time2 { get; set; }

        /// <summary>
        /// Zeit der Phase 3.
        /// </summary>
        long Time3 { get; set; }

        /// <summary>
        /// Zeit der Phase 4.
        /// </summary>
        long Time4 { get; set; }

        /// <summary>
        /// Zeit der Phase 4 beim Desolder.
        /// </summary>
        long Time4Desolder { get; set; }

        /// <summary>
        /// Maximale Abstufung beim Hochlauf.
        /// </summary>
        long Synchronisation { get; set; }

        /// <summary>
        /// Temperatur des Vorheiz-Feldes.
        /// </summary>
        long TempInit { get; set; }

        /// <summary>
        /// Temperatur des Vorheiz-Feldes.
        /// </summary>
        long Temp1 { get; set; }

        /// <summary>
        /// Temperatur des Aufheiz-Feldes.
        /// </summary>
        long Temp2 { get; set; }

        /// <summary>
        /// Temperatur des Schmelz-Feldes.
        /// </summary>
        long Temp3 { get; set; }

        /// <summary>
        /// Temperatur des Schmelz-Feldes beim Desolder.
        /// </summary>
        long Temp3Desolder { get; set; }

        /// <summary>
        /// Max. Temperatur der Leiterplatte.
        /// </summary>
        long TempLiquid { get; set; }

        /// <summary>
        /// Temperatur der Pipette.
        /// </summary>
        long TempPipette { get; set; }

        /// <summary>
        /// Maximale Temperatur in °C.
        /// </summary>
        long MaxTemperature { get; set; }

        /// <summary>
        /// Einstellungen der Automatisierung.
        /// </summary>
        long Automation { get; set; }

        /// <summary>
        /// Automatischer Entlötzyklus aktiv.
        /// </summary>
        bool AutomationDesolder { get; set; }

        /// <summary>
        /// Automatischer Bestückzyklus aktiv.
        /// </summary>
        bool AutomationPlace { get; set; }

        /// <summary>
        /// Automatischer Lötzyklus aktiv.
        /// </summary>
        bool AutomationSolder { get; set; }

        /// <summary>
        /// Automatischer Inspektionszyklus aktiv.
        /// </summary>
        bool AutomationInspection { get; set; }

        /// <summary>
        /// Name der Leiterplatte.
        /// </summary>
        string BoardName { get; set; }

        /// <summary>
        /// Verwendetes Bauteil.
        /// </summary>
        string Component { get; set; }

        /// <summary>
        /// X-Position des Bauteils.
        /// </summary>
        string PrintPosX { get; set; }

        /// <summary>
        /// Y-Position des Bauteils.
        /// </summary>
        string PrintPosY { get; set; }

        /// <summary>
        /// Bild der Bauteil-Ausrichtung.
        /// </summary>
        long OrientationResID { get; set; }

        /// <summary>
        /// Temperatursensor.
        /// </summary>
        int Sensor { get; set; }

        /// <summary>
        /// Typ des Temperatursensors.
        /// </summary>
        PridanexTemperatureSensorType TemperatureSensor { get; set; }

        /// <summary>
        /// Bild des Adapters.
        /// </summary>
        int AdapterResID { get; set; }

        /// <summary>
        /// Typ des Adapters.
        /// </summary>
        PridanexAdapterType Adapter { get; set; }

        /// <summary>
        /// Höhe des Heizkopfes.
        /// </summary>
        int HeadPos { get; set; }

        /// <summary>
        /// Höhe des Heizkopfes (lesbare Form).
        /// </summary>
        PridanexHeaterHeadPositionType HeaterHeadPosition { get; set; }

        /// <summary>
        /// Typ des Profils.
        /// </summary>
        long ProfilType { get; set; }

        /// <summary>
        /// Typ des Heizkopfes.
        /// </summary>
        PridanexHeaterHeadType HeaterHead { get; set; }

        /// <summary>
        /// Objektiv-Adapter.
        /// </summary>
        PridanexSplitOpticLensType ObjectLens { get; set; }

        /// <summary>
        /// Typ der Pipette.
        /// </summary>
        PridanexPipetteType Pipette { get; set; }

        /// <summary>
        /// Heater-Konfiguration der Gruppe 1.
        /// </summary>
        IPridanexHeaterConfig HeatertConfig1 { get; set; }

        /// <summary>
        /// Heater-Konfiguration der Gruppe 2.
        /// </summary>
        IPridanexHeaterConfig HeatertConfig2 { get; set; }

        /// <summary>
        /// Heater-Konfiguration der Gruppe 3.
        /// </summary>
        IPridanexHeaterConfig HeatertConfig3 { get; set; }

        /// <summary>
        /// Heater-Konfiguration der Gruppe 4.
        /// </summary>
        IPridanexHeaterConfig HeatertConfig4 { get; set; }

        /// <summary>
        /// Placer-Daten.
        /// </summary>
        IPridanexPlacerData PlacerData { get; set; }

        /// <summary>
        /// Sprache des Profils.
        /// </summary>
        string Language { get; set; }

        /// <summary>
        /// gibt an ob die Instanz valide ist (für DB-Übertragung geeignet)
        /// </summary>
        bool HasValidData { get; }

        /// <summary>
        /// Primärschlüssel des Datensatzes.
        /// </summary>
        string PrimaryKey { get; }

        /// <summary>
        /// Gibt an ob Instanz von Veränderungen geschützt ist.
        /// </summary>
        bool WriteProtected { get; set; }

        /// <summary>
        /// Erzeugt das Deep-Clone des Objektes.
        /// </summary>
        /// <returns>Das geklonte Objekt.</returns>
        IPridanexProfile Clone();
    }
}
