using System;
using EvdeNo.Common.Enums;

namespace EvdeNo.Common.Interfaces
{
    /// <summary>
    /// Interface für die Placer-Konfiguration der (nicht firmwarewirksamen) Benutzereinstellungen eines Profils.
    /// </summary>
    public interface IPridanexPlacerData
    {
        /// <summary>
        /// Das übergeordnete Profil.
        /// </summary>
        IPridanexProfile Profile { get; set; }

        /// <summary>
        /// Filtereinstellungen der Bildverarbeitung.
        /// </summary>
        [Obsolete("Zukünftig nur noch Property ComponentFilter verwenden da FilterValue nicht typsicher ist.")]
        long FilterValue { get; set; }

        /// <summary>
        /// Einstellungen der Automatisierung.
        /// </summary>
        long Automation { get; set; }

        /// <summary>
        /// Ziel-Position der X-Achse (für die Bildverarbeitung).
        /// </summary>
        long TargetPosX { get; set; }

        /// <summary>
        /// Ziel-Position der Y-Achse (für die Bildverarbeitung).
        /// </summary>
        long TargetPosY { get; set; }

        /// <summary>
        /// Endposition der Z-Achse (Bestückungsposition).
        /// </summary>
        long PlacerPosZ { get; set; }

        /// <summary>
        /// Auflöung des Platziervorgangs.
        /// </summary>
        long PlaceMode { get; set; }

        /// <summary>
        /// Skalierung der X-Achse.
        /// </summary>
        long ScaleX { get; set; }

        /// <summary>
        /// Skalierung der Y-Achse.
        /// </summary>
        long ScaleY { get; set; }

        /// <summary>
        /// Invertierung der Bildverarbeitung der Leiterplatte.
        /// </summary>
        bool InvertTargetImageOperator { get; set; }

        /// <summary>
        /// Invertierung der Bildverarbeitung des Bauteils.
        /// </summary>
        bool InvertComponentImageOperator { get; set; }

        /// <summary>
        /// Verlangsamung des Platziervorgangs in der Nähe der Endposition (Bestückungsposition).
        /// </summary>
        float SlowDownHeight { get; set; }

        /// <summary>
        /// Maximaler Anpressdruch der Bestückung auf der Leiterplatte.
        /// </summary>
        float MaxForce { get; set; }

        /// <summary>
        /// Filtereinstellungen der Bildverarbeitung.
        /// </summary>
        PridanexComponentFilterType ComponentFilter { get; set; }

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
        IPridanexPlacerData Clone();
    }
}
