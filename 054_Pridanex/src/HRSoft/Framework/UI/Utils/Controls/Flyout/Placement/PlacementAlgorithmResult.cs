/*
 * Carries a computed flyout item position and an indicator offset. Both are Point structs, so an
 * IndicatorOffset that was never set reads as (0,0).
 */
#region Usings

using JetBrains.Annotations;

using System.Windows;

#endregion

namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.Flyout.Placement
{
    public class PlacementAlgorithmResult
    {
        #region Public Properties

        [CanBeNull]
        public Point FlyoutItemPlacement
        {
            get;
            set;
        }

        [NotNull]
        public Point IndicatorOffset
        {
            get;
            set;
        }

        #endregion
    }
}
