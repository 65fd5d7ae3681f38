#region Usings

using System.Windows;

#endregion

namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.Flyout.Placement
{
    /// <summary>
    /// Places the flyout above the target, centred horizontally on it, and keeps it inside the
    /// host's width.
    /// </summary>
    public class TopPlacement : BasePlacement
    {
        #region Public Methods and Operators

        public override PlacementAlgorithmResult CalculatePlacement()
        {
            var result = new PlacementAlgorithmResult();

            var flyoutHalfWidth = this.flyoutItem.ActualWidth / 2;
            var placementTargetHalfWitdh = this.placementTarget.ActualWidth / 2;
            // Same horizontal centring and clamping as in BottomPlacement.
            var flyoutX = this.flyoutItem.ActualWidth > this.placementTarget.ActualWidth
                               ? this.pointOfTarget.X - (flyoutHalfWidth - placementTargetHalfWitdh)
                               : this.pointOfTarget.X + (placementTargetHalfWitdh - flyoutHalfWidth);
            var flyoutRightX = flyoutX + this.flyoutItem.ActualWidth;
            if (flyoutRightX > this.hostElement.ActualWidth)
            {
                flyoutX -= (flyoutRightX - this.hostElement.ActualWidth) + this.flyout.PlacementMargin;
            }
            else if (flyoutX < 0)
            {
                flyoutX = this.flyout.PlacementMargin;
            }

            // targetCentre - flyoutCentre points the south arrow at the target's centre.
            if (this.flyoutItem.SouthIndicator != null)
            {
                var placementTargetCenterX = this.pointOfTarget.X + placementTargetHalfWitdh;
                var flyoutItemCenterX = flyoutX + flyoutHalfWidth;
                var indicatorX = 0d;
                if (flyoutItemCenterX < this.pointOfTarget.X)
                {
                    indicatorX += placementTargetCenterX - flyoutItemCenterX;
                }
                else
                {
                    indicatorX -= flyoutItemCenterX - placementTargetCenterX;
                }

                result.IndicatorOffset = new Point(indicatorX, 0);
            }

            // The flyout's bottom edge sits VerticalOffset above the target's top.
            result.FlyoutItemPlacement = new Point(flyoutX, this.pointOfTarget.Y - this.flyoutItem.ActualHeight - this.flyout.VerticalOffset);
            return result;
        }

        /// <summary>
        /// The flyout's height plus offset and margin must be strictly smaller than the space
        /// above the target, which is pointOfTarget.Y.
        /// </summary>
        public override bool IsFitsHeight()
        {
            return this.flyoutItem.ActualHeight + this.flyout.VerticalOffset + this.flyout.PlacementMargin < this.pointOfTarget.Y;
        }

        public override bool IsFitsWidth()
        {
            return this.flyoutItem.ActualWidth + this.flyout.PlacementMargin < this.hostElement.ActualWidth;
        }

        #endregion
    }
}
