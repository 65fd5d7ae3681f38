/*
 * Serializable setting that holds one integer distance, in millimetres according to its name.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard
{
    [System.Serializable]
    public class ReduceZVelocity
    {
        #region Public Properties

        public int DistanceToReduceVelocityInMillimeter { get; set; }

        #endregion Public Properties
    }
}
