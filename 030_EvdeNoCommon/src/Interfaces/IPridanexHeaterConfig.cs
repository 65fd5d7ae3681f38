namespace EvdeNo.Common.Interfaces
{
    /// <summary>
    /// Interface für die Heater-Konfiguration der (nicht firmwarewirksamen) Benutzereinstellungen eines Profils.
    /// </summary>
    public interface IPridanexHeaterConfig
    {
        /// <summary>
        /// Das übergeordnete Profil.
        /// </summary>
        IPridanexProfile Profile { get; set; }

        /// <summary>
        /// Nummer der Zone (interner Verwendungszweck, kein Prozessparameter).
        /// </summary>
        long Zone { get; set; }

        /// <summary>
        /// Top-Heater Nr. 1 schaltbar (nach vorheizen).
        /// </summary>
        bool TopHeater1Enable { get; set; }

        /// <summary>
        /// Top-Heater Nr. 2 schaltbar (nach vorheizen).
        /// </summary>
        bool TopHeater2Enable { get; set; }

        /// <summary>
        /// Bottom-Heater Nr. 1 schaltbar (nach vorheizen).
        /// </summary>
        bool BotHeater1Enable { get; set; }

        /// <summary>
        /// Bottom-Heater Nr. 2 schaltbar (nach vorheizen).
        /// </summary>
        bool BotHeater2Enable { get; set; }

        /// <summary>
        /// Bottom-Heater Nr. 3 schaltbar (nach vorheizen).
        /// </summary>
        bool BotHeater3Enable { get; set; }

        /// <summary>
        /// Nachheizen der Bottom-Heater-Zone.
        /// </summary>
        long BoostBotHeater1 { get; set; }

        /// <summary>
        /// Nachheizen der Bottom-Heater-Zone.
        /// </summary>
        long BoostBotHeater2 { get; set; }

        /// <summary>
        /// Nachheizen der Bottom-Heater-Zone.
        /// </summary>
        long BoostBotHeater3 { get; set; }

        /// <summary>
        /// Regelungsart des Reglers.
        /// </summary>
        long ControlMode { get; set; }

        /// <summary>
        /// Lüfter-Umdrehungszahl 
        /// </summary>
        long FanSpeed { get; set; }

        /// <summary>
        /// Top-/Bottom-Balance.
        /// </summary>
        long Balance { get; set; }

        /// <summary>
        /// Balance für IR2-Heizer.
        /// </summary>
        long IR2FanBalance { get; set; }

        /// <summary>
        /// Temperatur-Offset der Kontaktmessung.
        /// </summary>
        long ContactOffset { get; set; }

        /// <summary>
        /// Digitale Bottom-Heater Nr1
        /// </summary>
        bool BotHeater1Fixed { get; set; }

        /// <summary>
        /// Digitale Bottom-Heater Nr2
        /// </summary>
        bool BotHeater2Fixed { get; set; }

        /// <summary>
        /// Digitale Bottom-Heater Nr3
        /// </summary>
        bool BotHeater3Fixed { get; set; }

        /// <summary>
        /// Hotair verwenden
        /// </summary>
        bool HotAirEnable { get; set; }

        /// <summary>
        /// Pipette verwenden
        /// </summary>
        bool PipetteEnable { get; set; }

        /// <summary>
        /// gibt an ob die Instanz valide ist (für DB-Übertragung geeignet)
        /// </summary>
        bool HasValidData { get; }

        /// <summary>
        /// Gibt an ob Instanz von Veränderungen geschützt ist.
        /// </summary>
        bool WriteProtected { get; set; }

        /// <summary>
        /// Erzeugt das Deep-Clone des Objektes.
        /// </summary>
        /// <returns>Das geklonte Objekt.</returns>
        IPridanexHeaterConfig Clone();
    }
}
