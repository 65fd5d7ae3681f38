namespace EvdeNo.Common.Interfaces
{
    /// <summary>
    /// Interface für Einstellungen mit Code und Werten.
    /// </summary>
    public interface IPridanexSettings
    {
        /// <summary>
        /// Code der Einstellung.
        /// </summary>
        string Code { get; set; }

        /// <summary>
        /// Value01 to Value12 are twelve untyped string slots belonging to the setting named by
        /// Code; any conversion to numbers or flags falls to the caller.
        /// </summary>
        string Value01 { get; set; }

        string Value02 { get; set; }

        string Value03 { get; set; }

        string Value04 { get; set; }

        string Value05 { get; set; }

        string Value06 { get; set; }

        string Value07 { get; set; }

        string Value08 { get; set; }

        string Value09 { get; set; }

        string Value10 { get; set; }

        string Value11 { get; set; }

        string Value12 { get; set; }

        /// <summary>
        /// gibt an ob die Instanz valide ist (für DB-Übertragung geeignet)
        /// </summary>
        bool HasValidData { get; }
    }
}
