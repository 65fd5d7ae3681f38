/*
 * Serializable settings wrapper whose only content is the Common group of values.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2
{
    [System.Serializable]
    public class HRSoft2
    {
        #region Public Properties

        public HRSoft2CommonValues Common { get; set; }

        #endregion Public Properties
    }
}
