/*
 * Places a flyout item to the right of its placement target. Its left edge starts at the target's
 * right edge plus HorizontalOffset. It is centred vertically on the target, then pushed back
 * inside the host's height. Setup must run first, since it caches the target's right edge, which
 * CalculatePlacement and IsFitsWidth read.
 */
#region Usings

using System.Diagnostics.CodeAnalysis;

using Microsoft.Practices.ServiceLocation;

using System.Windows;

#endregion

namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.Flyout.Placement
{
    public class RightPlacement : BasePlacement
    {
        #region Internal State

        /// <summary>
        /// Right edge of the target in host coordinates, pointOfTarget.X plus the target's width;
        /// zero until Setup runs.
        /// </summary>
        private double targetRightX;

        #endregion

        #region Public Methods and Operators

        public override PlacementAlgorithmResult CalculatePlacement()
        {
            var result = new PlacementAlgorithmResult();

            var flyoutHalfHeight = this.flyoutItem.ActualHeight / 2;
            var placementTargetHalfHeight = this.placementTarget.ActualHeight / 2;
            var targetRightX = this.targetRightX;
            // Centres the flyout on the target vertically: a 30-high target at Y = 200 and a
            // 90-high flyout give 200 + (15 - 45) = 170, spanning 170..260.
            var flyoutY = this.flyoutItem.ActualHeight > this.placementTarget.ActualHeight
                              ? this.pointOfTarget.Y - (flyoutHalfHeight - placementTargetHalfHeight)
                              : this.pointOfTarget.Y + (placementTargetHalfHeight - flyoutHalfHeight);
            var flyoutBottomY = flyoutY + this.flyoutItem.ActualHeight;
            // With host height 250 and margin 5, the bottom at 260 overflows by 10, so Y moves up
            // to 155. Only when there is no bottom overflow is a negative Y reset to the margin.
            if (flyoutBottomY > this.hostElement.ActualHeight)
            {
                flyoutY -= (flyoutBottomY - this.hostElement.ActualHeight) + this.flyout.PlacementMargin;
            }
            else if (flyoutY < 0)
            {
                flyoutY = this.flyout.PlacementMargin;
            }

            // EastIndicator gets the target centre minus the flyout centre; after the shift to
            // 155, that is 215 - 200 = 15.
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

            // HorizontalOffset leaves a gap between the target's right edge and the flyout.
            result.FlyoutItemPlacement = new Point(targetRightX + this.flyout.HorizontalOffset, flyoutY);
            return result;
        }

        public override bool IsFitsHeight()
        {
            return this.flyoutItem.ActualHeight + this.flyout.PlacementMargin < this.hostElement.ActualHeight;
        }

        public override bool IsFitsWidth()
        {
            // The room on the right is the host width minus the target's right edge; flyout width,
            // HorizontalOffset and PlacementMargin together must be strictly less than it.
            return this.flyoutItem.ActualWidth + this.flyout.HorizontalOffset + this.flyout.PlacementMargin < (this.hostElement.ActualWidth - this.targetRightX);
        }

        public override void Setup(Flyout flyout, FlyoutItem flyoutItem, FrameworkElement placementTarget, FrameworkElement hostElement, Point pointOfTarget)
        {
            base.Setup(flyout, flyoutItem, placementTarget, hostElement, pointOfTarget);
            this.targetRightX = pointOfTarget.X + placementTarget.ActualWidth;
        }

        #endregion
    }
}
