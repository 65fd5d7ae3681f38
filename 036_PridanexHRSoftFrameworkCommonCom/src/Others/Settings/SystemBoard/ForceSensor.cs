/*
 * Serializable force sensor thresholds held as three integers: Hard, Sensitive and a Hysteresis
 * value.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard
{
    [System.Serializable]
    public class ForceSensor
    {
        #region Public Properties

        public int Hard { get; set; }
        public int Hysteresis { get; set; }
        public int Sensitive { get; set; }

        #endregion Public Properties
    }
}
