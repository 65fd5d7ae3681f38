using System.Windows;

namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.Flyout.Placement
{
    /// <summary>
    /// Setup takes the flyout, its item, the target, the host and a point on the target.
    /// CalculatePlacement and the fit checks work on those inputs, and Release pairs with Setup.
    /// </summary>
    public interface IPlacementAlgorithm
    {
        /// <summary>
        /// Setup this instance.
        /// </summary>
        void Setup(Flyout flyout, FlyoutItem flyoutItem, FrameworkElement placementTarget, FrameworkElement hostElement, Point pointOfTarget);

        /// <summary>
        /// Calculates the placement. After executing this method the parameters
        /// HostLocation and DockPanelLocation should have been updated. The result is also returned.
        /// </summary>
        PlacementAlgorithmResult CalculatePlacement();

        /// <summary>
        /// Determines whether this instance is fits width; otherwise, <c>false</c>.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is fits width; otherwise, <c>false</c>.
        /// </returns>
        bool IsFitsWidth();

        /// <summary>
        /// Determines whether this instance is fits height; otherwise, <c>false</c>.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is fits height; otherwise, <c>false</c>.
        /// </returns>
        bool IsFitsHeight();

        /// <summary>
        /// Releases this instance.
        /// </summary>
        void Release();
    }
}
