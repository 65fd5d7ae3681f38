/*
 * Base class for the placement algorithms. Setup stores the flyout, its item, the target element,
 * the host element and the target's point in protected fields, and subclasses read them to compute
 * a position. The base CalculatePlacement returns null and the fit checks return false, so a
 * subclass must override them to be usable. Release clears the object references; pointOfTarget is
 * a value and stays as it was.
 */
#region Usings

using System.Diagnostics.CodeAnalysis;

using JetBrains.Annotations;

using Microsoft.Practices.ServiceLocation;

using System.Windows;

#endregion

namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.Flyout.Placement
{
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed")]
    public abstract class BasePlacement : IPlacementAlgorithm
    {
        #region Internal State

        /// <summary>
        /// Null before Setup and again after Release. The subclasses dereference these without
        /// checks, so calls must come between the two.
        /// </summary>
        [CanBeNull] protected Flyout flyout;
        [CanBeNull] protected FlyoutItem flyoutItem;
        [CanBeNull] protected FrameworkElement hostElement;
        [CanBeNull] protected FrameworkElement placementTarget;
        /// <summary>
        /// The subclasses treat this as the target's top-left corner in host coordinates.
        /// </summary>
        protected Point pointOfTarget;

        #endregion

        #region Public Methods and Operators

        public virtual PlacementAlgorithmResult CalculatePlacement()
        {
            return null;
        }

        public virtual bool IsFitsHeight()
        {
            return false;
        }

        public virtual bool IsFitsWidth()
        {
            return false;
        }

        public virtual void Release()
        {
            this.flyout = null;
            this.flyoutItem = null;
            this.placementTarget = null;
            this.hostElement = null;
        }

        public virtual void Setup(Flyout flyout, FlyoutItem flyoutItem, FrameworkElement placementTarget, FrameworkElement hostElement, Point pointOfTarget)
        {
            this.flyout = flyout;
            this.flyoutItem = flyoutItem;
            this.placementTarget = placementTarget;
            this.hostElement = hostElement;
            this.pointOfTarget = pointOfTarget;
        }

        #endregion
    }
}
