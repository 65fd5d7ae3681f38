/*
 * Places a flyout item to the left of its placement target. Its right edge is set against the
 * target's left edge and moved further left by HorizontalOffset. It is centred vertically on the
 * target, then pushed back inside the host's height. The fit checks test the host's height and the
 * room to the left of the target's X.
 */
#region Usings

using System.Diagnostics.CodeAnalysis;

using Microsoft.Practices.ServiceLocation;

using System.Windows;

#endregion

namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.Flyout.Placement
{
    public class LeftPlacement : BasePlacement
    {
        #region Public Methods and Operators

        public override PlacementAlgorithmResult CalculatePlacement()
        {
            var result = new PlacementAlgorithmResult();

            var flyoutHalfHeight = this.flyoutItem.ActualHeight / 2;
            var placementTargetHalfHeight = this.placementTarget.ActualHeight / 2;
            // Subtracting the flyout width aligns its right edge with the target's left edge; a
            // target at X = 300 and a flyout 120 wide give 180, before HorizontalOffset is taken
            // off.
            var flyoutX = this.pointOfTarget.X - this.flyoutItem.ActualWidth;
            // Either branch gives pointOfTarget.Y plus half the target height minus half the
            // flyout height, which centres it vertically; a 30-high target at Y = 200 and a
            // 90-high flyout give 170.
            var flyoutY = this.flyoutItem.ActualHeight > this.placementTarget.ActualHeight
                              ? this.pointOfTarget.Y - (flyoutHalfHeight - placementTargetHalfHeight)
                              : this.pointOfTarget.Y + (placementTargetHalfHeight - flyoutHalfHeight);
            var flyoutBottomY = flyoutY + this.flyoutItem.ActualHeight;
            // Only one edge is corrected: a bottom overflow shifts the flyout up by the overflow
            // plus PlacementMargin, and otherwise a negative Y is replaced by the margin.
            if (flyoutBottomY > this.hostElement.ActualHeight)
            {
                flyoutY -= (flyoutBottomY - this.hostElement.ActualHeight) + this.flyout.PlacementMargin;
            }
            else if (flyoutY < 0)
            {
                flyoutY = this.flyout.PlacementMargin;
            }

            // EastIndicator is offset vertically by the target centre minus the flyout centre, on
            // which both branches agree, so it keeps pointing at the target after a shift.
            if (this.flyoutItem.EastIndicator != null)
            {
                var placementTargetCenterY = this.pointOfTarget.Y + placementTargetHalfHeight;
                var flyoutItemCenterY = flyoutY + flyoutHalfHeight;
                var indicatorY = 0d;
                if (flyoutItemCenterY < this.pointOfTarget.Y)
                {
                    indicatorY += placementTargetCenterY - flyoutItemCenterY;
                }
                else
                {
                    indicatorY -= flyoutItemCenterY - placementTargetCenterY;
                }

                result.IndicatorOffset = new Point(0, indicatorY);
            }

            result.FlyoutItemPlacement = new Point(flyoutX - this.flyout.HorizontalOffset, flyoutY);
            return result;
        }

        public override bool IsFitsHeight()
        {
            return this.flyoutItem.ActualHeight + this.flyout.PlacementMargin < this.hostElement.ActualHeight;
        }

        public override bool IsFitsWidth()
        {
            // The room available is pointOfTarget.X, the distance from the host's left edge to the
            // target; flyout width minus HorizontalOffset plus PlacementMargin must be strictly
            // less than it.
            return this.flyoutItem.ActualWidth - this.flyout.HorizontalOffset + this.flyout.PlacementMargin < this.pointOfTarget.X;
        }

        public override void Setup(Flyout flyout, FlyoutItem flyoutItem, FrameworkElement placementTarget, FrameworkElement hostElement, Point pointOfTarget)
        {
            // Adds no state of its own; every value used comes from the base class.
            base.Setup(flyout, flyoutItem, placementTarget, hostElement, pointOfTarget);
        }

        #endregion
    }
}
