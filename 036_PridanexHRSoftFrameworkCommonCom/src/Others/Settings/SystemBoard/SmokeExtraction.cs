/*
 * Serializable smoke extraction setting that holds a single integer temperature threshold value.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard
{
    [System.Serializable]
    public class SmokeExtraction
    {
        #region Public Properties

        public int TemperatureThresholdValue { get; set; }

        #endregion Public Properties
    }
}
