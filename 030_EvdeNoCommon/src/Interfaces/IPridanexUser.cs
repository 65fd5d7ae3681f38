using System;
using EvdeNo.Common.Enums;

namespace EvdeNo.Common.Interfaces
{
    /// <summary>
    /// Interface für einen Benutzer.
    /// </summary>
    public interface IPridanexUser
    {
        /// <summary>
        /// Name des Benutzers.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Passwort des Benutzers.
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// Beschreibung des Benutzers.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Benutzergruppe.
        /// </summary>
        PridanexUserGroupType UserGroup { get; set; }

        /// <summary>
        /// Erstellungsdatum.
        /// </summary>
        DateTime DateCreate { get; set; }

        /// <summary>
        /// Name der Anwendung.
        /// </summary>
        string AppName { get; set; }

        /// <summary>
        /// Gibt an ob der Benutzer gesperrt ist.
        /// </summary>
        bool Blocked { get; set; }

        /// <summary>
        /// Anzahl der Anmeldungen.
        /// </summary>
        long LogginCount { get; set; }

        /// <summary>
        /// Gibt an ob der Benutzer angemeldet ist.
        /// </summary>
        bool LoggedIn { get; set; }

        /// <summary>
        /// Gibt an ob Dokumente angezeigt werden.
        /// </summary>
        bool ShowDocs { get; set; }

        /// <summary>
        /// Datum der letzten Sperrung.
        /// </summary>
        DateTime DateLastLock { get; set; }

        /// <summary>
        /// Gibt an ob der Benutzer veraltet ist.
        /// </summary>
        bool Deprecated { get; set; }

        /// <summary>
        /// Automatische Archivierung.
        /// </summary>
        bool AutoArchiv { get; set; }

        /// <summary>
        /// Profilbaum des Benutzers.
        /// </summary>
        IPridanexProfileTreeNode ProfilTree { get; set; }

        /// <summary>
        /// gibt an ob die Instanz valide ist (für DB-Übertragung geeignet)
        /// </summary>
        bool HasValidData { get; }
    }
}
