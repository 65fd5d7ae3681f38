/*
 * Places a flyout item below its placement target, centred horizontally on the target and pushed
 * back inside the host's width, and reports whether it fits in the space under the target. Setup
 * must run first, because it stores the inputs through the base class and caches the target's
 * bottom edge, which every other method reads.
 */
#region Usings

using System.Diagnostics.CodeAnalysis;

using Microsoft.Practices.ServiceLocation;

using System.Windows;

#endregion

namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.Flyout.Placement
{
    public class BottomPlacement : BasePlacement
    {
        #region Internal State

        /// <summary>
        /// Bottom edge of the target in host coordinates, pointOfTarget.Y plus the target's height;
        /// zero until Setup runs.
        /// </summary>
        private double targetBottomY;

        #endregion

        #region Public Methods and Operators

        public override PlacementAlgorithmResult CalculatePlacement()
        {
            var result = new PlacementAlgorithmResult();

            var flyoutHalfWidth = this.flyoutItem.ActualWidth / 2;
            var placementTargetHalfWitdh = this.placementTarget.ActualWidth / 2;
            var targetBottomY = this.targetBottomY;
            // Both branches give pointOfTarget.X plus half the target width minus half the flyout
            // width, which centres the flyout. A 40-wide target at X = 100 and a 100-wide flyout
            // give 70, spanning 70..170 around the centre 120.
            var flyoutX = this.flyoutItem.ActualWidth > this.placementTarget.ActualWidth
                               ? this.pointOfTarget.X - (flyoutHalfWidth - placementTargetHalfWitdh)
                               : this.pointOfTarget.X + (placementTargetHalfWitdh - flyoutHalfWidth);
            var flyoutRightX = flyoutX + this.flyoutItem.ActualWidth;
            // Only one edge is corrected. A right overflow shifts left by the overflow plus
            // PlacementMargin, so host width 150 and margin 5 move 70 to 45. Otherwise a negative
            // X is set to the margin.
            if (flyoutRightX > this.hostElement.ActualWidth)
            {
                flyoutX -= (flyoutRightX - this.hostElement.ActualWidth) + this.flyout.PlacementMargin;
            }
            else if (flyoutX < 0)
            {
                flyoutX = this.flyout.PlacementMargin;
            }

            // Either branch yields the target centre minus the flyout centre, so the indicator
            // points back at the target after any shift; in the example above, 120 - 95 gives 25.
            if (this.flyoutItem.NorthIndicator != null)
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

            // VerticalOffset adds a gap below the target's bottom edge.
            result.FlyoutItemPlacement = new Point(flyoutX, targetBottomY + this.flyout.VerticalOffset);
            return result;
        }

        public override bool IsFitsHeight()
        {
            // The comparison is strict, so a flyout that exactly fills the space below the target
            // is reported as not fitting.
            return this.flyoutItem.ActualHeight + this.flyout.VerticalOffset + this.flyout.PlacementMargin < (this.hostElement.ActualHeight - this.targetBottomY);
        }

        public override bool IsFitsWidth()
        {
            // Compares against the full host width, since CalculatePlacement shifts X to keep the
            // flyout inside.
            return this.flyoutItem.ActualWidth + this.flyout.PlacementMargin < this.hostElement.ActualWidth;
        }

        public override void Setup(Flyout flyout, FlyoutItem flyoutItem, FrameworkElement placementTarget, FrameworkElement hostElement, Point pointOfTarget)
        {
            base.Setup(flyout, flyoutItem, placementTarget, hostElement, pointOfTarget);
            this.targetBottomY = pointOfTarget.Y + placementTarget.ActualHeight;
        }

        #endregion
    }
}
