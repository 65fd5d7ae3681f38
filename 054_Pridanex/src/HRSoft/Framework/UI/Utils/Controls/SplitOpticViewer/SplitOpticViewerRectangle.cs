namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.SplitOpticViewer {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents a rectangle of the split optic viewer.
    /// </summary>
    public class SplitOpticViewerRectangle : Control {
        /// <summary>
        /// Represents the dependency property of the count.
        /// </summary>
        public static readonly DependencyProperty CountProperty;

        /// <summary>
        /// Represents the dependency property of the preview state.
        /// </summary>
        public static readonly DependencyProperty IsPreviewProperty;


        /// <summary>
        /// Represents the dependency property of the preview rectangle style.
        /// </summary>
        public static readonly DependencyProperty PreviewRectangleStyleProperty;

        /// <summary>
        /// Represents the dependency property of the rectangle style.
        /// </summary>
        public static readonly DependencyProperty RectangleStyleProperty;

        /// <summary>
        /// Initializes static members of the <see cref="SplitOpticViewerRectangle" /> class.
        /// </summary>
        static SplitOpticViewerRectangle() {
            // Count
            CountProperty = DependencyProperty.Register(
                "Count",
                typeof(int),
                typeof(SplitOpticViewerRectangle),
                new FrameworkPropertyMetadata(0)
                );

            // IsPreview
            IsPreviewProperty = DependencyProperty.Register(
                "IsPreview",
                typeof(bool),
                typeof(SplitOpticViewerRectangle),
                new FrameworkPropertyMetadata(false)
                );

            // Preview Rectangle Style
            PreviewRectangleStyleProperty = DependencyProperty.Register(
                "PreviewRectangleStyle",
                typeof(Style),
                typeof(SplitOpticViewerRectangle),
                new FrameworkPropertyMetadata(null)
                );

            // Rectangle Syle
            RectangleStyleProperty = DependencyProperty.Register(
                "RectangleStyle",
                typeof(Style),
                typeof(SplitOpticViewerRectangle),
                new FrameworkPropertyMetadata(null)
                );

            // Without this default style key the control would use the Control base style and show
            // nothing. With it, the theme style keyed by this type is picked up.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SplitOpticViewerRectangle),
                new FrameworkPropertyMetadata(typeof(SplitOpticViewerRectangle))
                );
        }

        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        public int Count {
            get {
                // Count is registered as int with a default of 0, so the unboxing cast always
                // matches.
                return (int)GetValue(CountProperty);
            }

            set {
                // XAML and bindings write through the dependency property, not this wrapper. Logic
                // added to these setters would therefore be skipped.
                SetValue(CountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the preview state.
        /// </summary>
        public bool IsPreview {
            get {
                // IsPreview defaults to false.
                return (bool)GetValue(IsPreviewProperty);
            }

            set {
                SetValue(IsPreviewProperty, value);
            }
        }


        /// <summary>
        /// Gets or sets the preview rectangle style.
        /// </summary>
        public Style PreviewRectangleStyle {
            get {
                // PreviewRectangleStyle and RectangleStyle both default to null. No change
                // callback is registered, so setting either one does nothing on its own beyond
                // what the control template binds to it.
                return (Style)GetValue(PreviewRectangleStyleProperty);
            }

            set {
                SetValue(PreviewRectangleStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the rectangle style.
        /// </summary>
        public Style RectangleStyle {
            get {
                return (Style)GetValue(RectangleStyleProperty);
            }

            set {
                SetValue(RectangleStyleProperty, value);
            }
        }
    }
}
