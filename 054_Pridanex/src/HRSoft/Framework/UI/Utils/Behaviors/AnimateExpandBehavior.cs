namespace Pridanex.HRSoft.Framework.UI.Utils.Behaviors
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Interactivity;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Behavior that animates the expanding and collapsing of an element's size.
    /// </summary>
    public class AnimateExpandBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Expanded width property.
        /// </summary>
        public static readonly DependencyProperty ExpandedWidthProperty = DependencyProperty.RegisterAttached(
            "ExpandedWidth",
            typeof(double),
            typeof(AnimateExpandBehavior),
            new FrameworkPropertyMetadata(double.NaN, ExpandedCollapsedSizePropertiesChanged));

        /// <summary>
        /// Expanded height property.
        /// </summary>
        public static readonly DependencyProperty ExpandedHeightProperty = DependencyProperty.RegisterAttached(
            "ExpandedHeight",
            typeof(double),
            typeof(AnimateExpandBehavior),
            new FrameworkPropertyMetadata(double.NaN, ExpandedCollapsedSizePropertiesChanged));

        /// <summary>
        /// Collapsed width property.
        /// </summary>
        public static readonly DependencyProperty CollapsedWidthProperty = DependencyProperty.RegisterAttached(
            "CollapsedWidth",
            typeof(double),
            typeof(AnimateExpandBehavior),
            new FrameworkPropertyMetadata(double.NaN, ExpandedCollapsedSizePropertiesChanged));

        /// <summary>
        /// collapsed height property.
        /// </summary>
        public static readonly DependencyProperty CollapsedHeightProperty = DependencyProperty.RegisterAttached(
            "CollapsedHeight",
            typeof(double),
            typeof(AnimateExpandBehavior),
            new FrameworkPropertyMetadata(double.NaN, ExpandedCollapsedSizePropertiesChanged));

        /// <summary>
        /// Stays open on focus property.
        /// </summary>
        public static readonly DependencyProperty StaysOpenOnFocusProperty = DependencyProperty.RegisterAttached(
            "StaysOpenOnFocus",
            typeof(bool),
            typeof(AnimateExpandBehavior),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Duration Property.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.RegisterAttached(
            "Duration",
            typeof(TimeSpan),
            typeof(AnimateExpandBehavior),
            new FrameworkPropertyMetadata(TimeSpan.FromSeconds(0.5), DurationPropertyChanged));

        /// <summary>
        /// Is expanded property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.RegisterAttached(
            "IsExpanded",
            typeof(bool),
            typeof(AnimateExpandBehavior),
            new FrameworkPropertyMetadata(false, IsExpandedPropertyChanged));

        /// <summary>
        /// Size mode property.
        /// </summary>
        public static readonly DependencyProperty SizeModeProperty = DependencyProperty.RegisterAttached(
            "SizeMode",
            typeof(AnimateExpandBehaviorSizeMode),
            typeof(AnimateExpandBehavior),
            new FrameworkPropertyMetadata(AnimateExpandBehaviorSizeMode.Parent));

        /// <summary>
        /// Size source Property.
        /// </summary>
        public static readonly DependencyProperty SizeSourceProperty =
            DependencyProperty.Register(
                "SizeSource",
                typeof(FrameworkElement),
                typeof(AnimateExpandBehavior),
                new FrameworkPropertyMetadata(null, ExpandedCollapsedSizePropertiesChanged));

        /// <summary>
        /// Constant Fallback Collapsed width.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const double FallbackCollapsedHeight = double.NaN;

        /// <summary>
        /// Constant Fallback Collapsed width.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const double FallbackCollapsedWidth = double.NaN;

        /// <summary>
        /// Constant Fallback Expanded height.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const double FallbackExpandedHeight = double.NaN;

        /// <summary>
        /// Constant Fallback Expanded width.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const double FallbackExpandedWidth = double.NaN;

        /// <summary>
        /// Constant Property Category.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Constant Field")]
        private const string PropertyCategory = "Customer AnimateExpandBehavior Properties";

        /// <summary>
        /// Size animation.
        /// </summary>
        private DoubleAnimation heightAnimation;

        /// <summary>
        /// Is internal Loaded Flag.
        /// </summary>
        private bool internalIsLoaded;

        /// <summary>
        /// Resize storyboard.
        /// </summary>
        private Storyboard resizeSb;

        /// <summary>
        /// Size animation.
        /// </summary>
        private DoubleAnimation widthAnimation;

        /// <summary>
        /// Gets or sets the collapsed height.
        /// </summary>
        [Description("Gets or sets the collapsed height.")]
        [Category(PropertyCategory)]
        public double CollapsedHeight
        {
            get
            {
                // NaN, the default for all four sizes, means that size is measured from
                // SizeSource. Equal collapsed and expanded values pin that dimension to the value
                // in both states.
                return (double)this.GetValue(CollapsedHeightProperty);
            }

            set
            {
                this.SetValue(CollapsedHeightProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the collapsed width.
        /// </summary>
        [Description("Gets or sets the collapsed width.")]
        [Category(PropertyCategory)]
        public double CollapsedWidth
        {
            get
            {
                return (double)this.GetValue(CollapsedWidthProperty);
            }

            set
            {
                this.SetValue(CollapsedWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the animation duration.
        /// </summary>
        [Description("Gets or sets the animation duration.")]
        [Category(PropertyCategory)]
        public TimeSpan Duration
        {
            get
            {
                return (TimeSpan)this.GetValue(DurationProperty);
            }

            set
            {
                this.SetValue(DurationProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the expanded height.
        /// </summary>
        [Description("Gets or sets the expanded height.")]
        [Category(PropertyCategory)]
        public double ExpandedHeight
        {
            get
            {
                return (double)this.GetValue(ExpandedHeightProperty);
            }

            set
            {
                this.SetValue(ExpandedHeightProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the expanded width.
        /// </summary>
        [Description("Gets or sets the expanded width.")]
        [Category(PropertyCategory)]
        public double ExpandedWidth
        {
            get
            {
                return (double)this.GetValue(ExpandedWidthProperty);
            }

            set
            {
                this.SetValue(ExpandedWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the is expanded state.
        /// </summary>
        [Description("Gets or sets the is expanded state.")]
        [Category(PropertyCategory)]
        public bool IsExpanded
        {
            get
            {
                return (bool)this.GetValue(IsExpandedProperty);
            }

            set
            {
                this.SetValue(IsExpandedProperty, value);
            }
        }

        /// <summary>
        /// Gets the SizeMode.
        /// </summary>
        [Description("Gets the SizeMode.")]
        [Category(PropertyCategory)]
        public AnimateExpandBehaviorSizeMode SizeMode
        {
            get
            {
                // Chooses which sides of the measuring constraint come from the parent's
                // RenderSize. TryGetMeasureSize shows the cases.
                return (AnimateExpandBehaviorSizeMode)this.GetValue(SizeModeProperty);
            }

            set
            {
                this.SetValue(SizeModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the size source.
        /// </summary>
        [Description("Gets or sets the size source.")]
        [Category(PropertyCategory)]
#pragma warning disable SA1623 // Property summary documentation must match accessors
        public FrameworkElement SizeSource
#pragma warning restore SA1623 // Property summary documentation must match accessors
        {
            get
            {
                // SizeSource is the element measured when a size is NaN. Without it, no measured
                // size is applied and that dimension keeps its current value.
                return (FrameworkElement)this.GetValue(SizeSourceProperty);
            }

            set
            {
                this.SetValue(SizeSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the indicator whether the control should stay expanded on focus or not.
        /// </summary>
        [Description("Gets or sets the indicator whether the control should stay expanded on focus or not.")]
        [Category(PropertyCategory)]
        public bool StaysOpenOnFocus
        {
            get
            {
                return (bool)this.GetValue(StaysOpenOnFocusProperty);
            }

            set
            {
                this.SetValue(StaysOpenOnFocusProperty, value);
            }
        }

        /// <summary>
        /// Stores the initial width.
        /// </summary>
        private double initialWidth = double.NaN;

        /// <summary>
        /// Stores the initial height.
        /// </summary>
        private double initialHeight = double.NaN;

        /// <summary>
        /// Gets the CollapsedHeight.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <returns> The Value.</returns>
        [Description("Gets the CollapsedHeight.")]
        [Category(PropertyCategory)]
        public static double GetCollapsedHeight(UIElement element)
        {
            // These static accessors read and write the value on an element. The change callbacks
            // only react when the target is an AnimateExpandBehavior, so a value set on an element
            // through them starts no resize.
            return (double)element.GetValue(CollapsedHeightProperty);
        }

        /// <summary>
        /// Gets the CollapsedWidth.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <returns> The Value.</returns>
        [Description("Gets the CollapsedWidth.")]
        [Category(PropertyCategory)]
        public static double GetCollapsedWidth(UIElement element)
        {
            return (double)element.GetValue(CollapsedWidthProperty);
        }

        /// <summary>
        /// Gets the Duration.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <returns> The Value.</returns>
        [Description("Gets the Duration.")]
        [Category(PropertyCategory)]
        public static TimeSpan GetDuration(UIElement element)
        {
            return (TimeSpan)element.GetValue(DurationProperty);
        }

        /// <summary>
        /// Gets the ExpandedHeight.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <returns> The Value.</returns>
        [Description("Gets the ExpandedHeight.")]
        [Category(PropertyCategory)]
        public static double GetExpandedHeight(UIElement element)
        {
            return (double)element.GetValue(ExpandedHeightProperty);
        }

        /// <summary>
        /// Gets the ExpandedWidth.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <returns> The Value.</returns>
        [Description("Gets the ExpandedWidth.")]
        [Category(PropertyCategory)]
        public static double GetExpandedWidth(UIElement element)
        {
            return (double)element.GetValue(ExpandedWidthProperty);
        }

        /// <summary>
        /// Gets the IsExpanded.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <returns> The Value.</returns>
        [Description("Gets the IsExpanded.")]
        [Category(PropertyCategory)]
        public static bool GetIsExpanded(UIElement element)
        {
            return (bool)element.GetValue(IsExpandedProperty);
        }

        /// <summary>
        /// Gets the SizeMode.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <returns> The Value.</returns>
        [Description("Gets the SizeMode.")]
        [Category(PropertyCategory)]
        public static AnimateExpandBehaviorSizeMode GetSizeMode(UIElement element)
        {
            return (AnimateExpandBehaviorSizeMode)element.GetValue(SizeModeProperty);
        }

        /// <summary>
        /// Gets the StaysOpenOnFocus.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <returns> The Value.</returns>
        [Description("Gets the StaysOpenOnFocus.")]
        [Category(PropertyCategory)]
        public static bool GetStaysOpenOnFocus(UIElement element)
        {
            return (bool)element.GetValue(StaysOpenOnFocusProperty);
        }

        /// <summary>
        /// Sets the CollapsedHeight.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <param name="value"> The value to set.</param>
        [Description("Sets the CollapsedHeight.")]
        [Category(PropertyCategory)]
        public static void SetCollapsedHeight(UIElement element, double value)
        {
            element.SetValue(CollapsedHeightProperty, value);
        }

        /// <summary>
        /// Sets the CollapsedWidth.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <param name="value"> The value to set.</param>
        [Description("Sets the CollapsedWidth.")]
        [Category(PropertyCategory)]
        public static void SetCollapsedWidth(UIElement element, double value)
        {
            element.SetValue(CollapsedWidthProperty, value);
        }

        /// <summary>
        /// Sets the Duration.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <param name="value"> The value to set.</param>
        [Description("Sets the Duration.")]
        [Category(PropertyCategory)]
        public static void SetDuration(UIElement element, TimeSpan value)
        {
            element.SetValue(DurationProperty, value);
        }

        /// <summary>
        /// Sets the ExpandedHeight.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <param name="value"> The value to set.</param>
        [Description("Sets the ExpandedHeight.")]
        [Category(PropertyCategory)]
        public static void SetExpandedHeight(UIElement element, double value)
        {
            element.SetValue(ExpandedHeightProperty, value);
        }

        /// <summary>
        /// Sets the ExpandedWidth.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <param name="value"> The value to set.</param>
        [Description("Sets the ExpandedWidth.")]
        [Category(PropertyCategory)]
        public static void SetExpandedWidth(UIElement element, double value)
        {
            element.SetValue(ExpandedWidthProperty, value);
        }

        /// <summary>
        /// Sets the IsExpanded.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <param name="value"> The value to set.</param>
        [Description("Sets the IsExpanded.")]
        [Category(PropertyCategory)]
        public static void SetIsExpanded(UIElement element, bool value)
        {
            element.SetValue(IsExpandedProperty, value);
        }

        /// <summary>
        /// Sets the SizeMode.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <param name="value"> The value to set.</param>
        [Description("Sets the SizeMode.")]
        [Category(PropertyCategory)]
        public static void SetSizeMode(UIElement element, AnimateExpandBehaviorSizeMode value)
        {
            element.SetValue(SizeModeProperty, value);
        }

        /// <summary>
        /// Sets the StaysOpenOnFocus.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <param name="value"> The value to set.</param>
        [Description("Sets the StaysOpenOnFocus.")]
        [Category(PropertyCategory)]
        public static void SetStaysOpenOnFocus(UIElement element, bool value)
        {
            element.SetValue(StaysOpenOnFocusProperty, value);
        }

        /// <summary>
        /// Called after element has been initialized.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Once Init has run, setup is not hooked again.
            if (this.internalIsLoaded)
            {
                return;
            }

            // Setup waits for Loaded because measuring against the parent's RenderSize needs a
            // laid-out tree.
            this.AssociatedObject.Loaded += this.Init;
        }

        /// <summary>
        /// Called when [detaching].
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Loaded -= this.Init;

            if (!this.internalIsLoaded)
            {
                return;
            }

            this.internalIsLoaded = false;

            // Puts back the Width and Height captured in Init. NaN there means Auto, so an element
            // that had no explicit size goes back to sizing itself.
            this.AssociatedObject.Height = this.initialHeight;
            this.AssociatedObject.Width = this.initialWidth;

            //// Clear initial values
            this.initialHeight = double.NaN;
            this.initialWidth = double.NaN;
            this.resizeSb.Children.Clear();
            this.widthAnimation = null;
            this.heightAnimation = null;
            this.resizeSb = null;
        }

        /// <summary>
        /// Durations the property changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void DurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as AnimateExpandBehavior;
            // The animations exist only after Init, so earlier changes are skipped here. Init
            // applies Duration itself through UpdateAnimation.
            if (behavior == null || !behavior.internalIsLoaded)
            {
                return;
            }

            behavior.UpdateAnimation();
        }

        /// <summary>
        /// Expanded collapsed properties changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void ExpandedCollapsedSizePropertiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as AnimateExpandBehavior;
            // Before Init there is no storyboard, and Init applies the current sizes without
            // animation. After Init, any size or SizeSource change animates to the new target.
            if (behavior == null || !behavior.internalIsLoaded)
            {
                return;
            }

            behavior.UpdateIsExpandedState(true);
        }

        /// <summary>
        /// IsExpanded property changed.
        /// </summary>
        /// <param name="d">The <see cref="d" />.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" />.</param>
        private static void IsExpandedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as AnimateExpandBehavior;
            if (behavior == null || !behavior.internalIsLoaded)
            {
                return;
            }

            // Toggling IsExpanded animates from the current actual size to the new target.
            behavior.UpdateIsExpandedState(true);
        }

        /// <summary>
        /// Gets the height animation value.
        /// </summary>
        /// <returns> double double.</returns>
        private double GetHeightAnimationValue()
        {
            //// no animation
            if (this.CollapsedHeight.Equals(this.ExpandedHeight))
            {
                // double.Equals, unlike ==, treats NaN as equal to NaN. When both heights are
                // unset, this returns NaN and the height is left alone. Equal fixed values such as
                // 40 and 40 return 40.
                return this.CollapsedHeight;
            }

            //// measure content
            if (this.IsExpanded)
            {
                // A NaN expanded height becomes the desired height of SizeSource, measured against
                // the constraint from TryGetMeasureSize.
                if (double.IsNaN(this.ExpandedHeight))
                {
                    Size size;
                    if (!this.TryGetMeasureSize(out size))
                    {
                        // There is no logical parent or no SizeSource. NaN tells the caller to
                        // leave the height unchanged.
                        return double.NaN;
                    }

                    this.SizeSource.Measure(size);
                    return double.IsNaN(this.SizeSource.DesiredSize.Height) ? double.NaN : this.SizeSource.DesiredSize.Height;
                }

                return this.ExpandedHeight;
            }

            // The collapsed side follows the same rule: NaN measures SizeSource, and any other
            // value is used as given.
            if (double.IsNaN(this.CollapsedHeight))
            {
                Size size;
                if (!this.TryGetMeasureSize(out size))
                {
                    return double.NaN;
                }

                this.SizeSource.Measure(size);
                return double.IsNaN(this.SizeSource.DesiredSize.Height) ? double.NaN : this.SizeSource.DesiredSize.Height;
            }

            return this.CollapsedHeight;
        }

        /// <summary>
        /// Gets the width animation value.
        /// </summary>
        /// <returns> Double Width animation value.</returns>
        private double GetWidthAnimationValue()
        {
            //// no animation
            if (this.CollapsedWidth.Equals(this.ExpandedWidth))
            {
                // Same rules as for the height, applied to the width.
                return this.CollapsedWidth;
            }

            //// measure content
            if (this.IsExpanded)
            {
                if (double.IsNaN(this.ExpandedWidth))
                {
                    Size size;
                    if (!this.TryGetMeasureSize(out size))
                    {
                        return double.NaN;
                    }

                    this.SizeSource.Measure(size);
                    return double.IsNaN(this.SizeSource.DesiredSize.Width) ? double.NaN : this.SizeSource.DesiredSize.Width;
                }

                return this.ExpandedWidth;
            }

            if (double.IsNaN(this.CollapsedWidth))
            {
                Size size;
                if (!this.TryGetMeasureSize(out size))
                {
                    return double.NaN;
                }

                this.SizeSource.Measure(size);
                return double.IsNaN(this.SizeSource.DesiredSize.Width) ? double.NaN : this.SizeSource.DesiredSize.Width;
            }

            return this.CollapsedWidth;
        }

        /// <summary>
        /// Inits the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Init(object sender, RoutedEventArgs e)
        {
            // Loaded is raised again each time the element re-enters the tree. Setup must run only
            // once, or new animations would replace those the storyboard holds.
            if (this.internalIsLoaded)
            {
                return;
            }

            this.internalIsLoaded = true;

            //// Initialize initial width and height
            this.initialWidth = this.AssociatedObject.Width;
            // Captured as local values, NaN when Auto, so OnDetaching can restore them.
            this.initialHeight = this.AssociatedObject.Height;

            // The 0.5 second durations are replaced by the Duration property in UpdateAnimation
            // below.
            this.widthAnimation = new DoubleAnimation
            {
                BeginTime = TimeSpan.Zero,
                Duration = TimeSpan.FromSeconds(0.5),
                EasingFunction = new CubicEase
                {
                    EasingMode = EasingMode.EaseInOut
                }
            };

            // Height starts 0.1 s after width. With the default 0.5 s duration, the width settles
            // at 0.5 s and the height at 0.6 s.
            this.heightAnimation = new DoubleAnimation
            {
                BeginTime = TimeSpan.FromSeconds(0.1),
                Duration = TimeSpan.FromSeconds(0.5),
                EasingFunction = new CubicEase
                {
                    EasingMode = EasingMode.EaseInOut
                }
            };

            this.resizeSb = new Storyboard();
            this.resizeSb.Begin();
            // Targets are set on the objects directly, so Begin needs no containing element. The
            // animated properties are Width and Height, since ActualWidth and ActualHeight are
            // read-only.
            Storyboard.SetTarget(this.widthAnimation, this.AssociatedObject);
            Storyboard.SetTarget(this.heightAnimation, this.AssociatedObject);
            Storyboard.SetTargetProperty(this.widthAnimation, new PropertyPath("Width"));
            Storyboard.SetTargetProperty(this.heightAnimation, new PropertyPath("Height"));

            this.resizeSb.Children.Add(this.widthAnimation);
            this.resizeSb.Children.Add(this.heightAnimation);

            this.internalIsLoaded = true;

            this.UpdateAnimation();
            // The first state is applied without animation, so the element starts at its collapsed
            // or expanded size instead of growing into it.
            this.UpdateIsExpandedState(false);
        }

        /// <summary>
        /// Sizes the source loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void SizeSourceLoaded(object sender, RoutedEventArgs e)
        {
            if (this.internalIsLoaded)
            {
                return;
            }

            this.internalIsLoaded = true;
            this.UpdateIsExpandedState(false);
        }

        /// <summary>
        /// Tries the get measure size.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns> True if it worked.</returns>
        private bool TryGetMeasureSize(out Size size)
        {
            // Infinity in a dimension lets SizeSource report its full desired size there.
            size = new Size(double.PositiveInfinity, double.PositiveInfinity);
            var parent = this.AssociatedObject.Parent as UIElement;
            if (parent == null || this.SizeSource == null)
            {
                return false;
            }

            // Example with a parent rendered at 300 x 200: InfiniteWidth measures against (∞,
            // 200), InfiniteHeight against (300, ∞), and Parent against (300, 200).
            if (this.SizeMode == AnimateExpandBehaviorSizeMode.InfiniteWidth || this.SizeMode == AnimateExpandBehaviorSizeMode.Parent)
            {
                size.Height = parent.RenderSize.Height;
            }

            if (this.SizeMode == AnimateExpandBehaviorSizeMode.InfiniteHeight || this.SizeMode == AnimateExpandBehaviorSizeMode.Parent)
            {
                size.Width = parent.RenderSize.Width;
            }

            return true;
        }

        /// <summary>
        /// Updates the animation.
        /// </summary>
        private void UpdateAnimation()
        {
            // Called only after Init has created both animations.
            this.widthAnimation.Duration = this.Duration;
            this.heightAnimation.Duration = this.Duration;
        }

        /// <summary>
        /// Updates the state of the is expanded.
        /// </summary>
        /// <param name="withAnimation">if set to <c>true</c> [with animation].</param>
        private void UpdateIsExpandedState(bool withAnimation)
        {
            var widthValue = this.GetWidthAnimationValue();
            var heightValue = this.GetHeightAnimationValue();

            if (withAnimation)
            {
                // Starting from the actual rendered size keeps a toggle made mid-animation
                // continuous instead of jumping.
                this.widthAnimation.From = this.AssociatedObject.ActualWidth;
                this.heightAnimation.From = this.AssociatedObject.ActualHeight;
                // Children are rebuilt each time, so a dimension whose target is NaN is not
                // animated and keeps its current value.
                this.resizeSb.Children.Clear();

                if (!double.IsNaN(widthValue))
                {
                    this.widthAnimation.To = widthValue;
                    this.resizeSb.Children.Add(this.widthAnimation);
                }

                if (!double.IsNaN(heightValue))
                {
                    this.heightAnimation.To = heightValue;
                    this.resizeSb.Children.Add(this.heightAnimation);
                }

                // Calling Begin while the previous run is active restarts it from the From values
                // just set.
                this.resizeSb.Begin();
            }
            else
            {
                // A finished storyboard holds its end values, and animated values take precedence
                // over local ones. It is stopped first, or the Width and Height set below would
                // not show.
                if (this.resizeSb.GetCurrentState() != ClockState.Stopped)
                {
                    this.resizeSb.Stop();
                }

                // A NaN target leaves that dimension as it is.
                if (!double.IsNaN(widthValue))
                {
                    this.AssociatedObject.Width = widthValue;
                }

                if (!double.IsNaN(heightValue))
                {
                    this.AssociatedObject.Height = heightValue;
                }
            }
        }
    }
}
