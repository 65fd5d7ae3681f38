/*
 * A user control whose ImageVisibility dependency property is copied onto its _image element by a
 * change callback, so binding ImageVisibility shows or hides that element.
 */
using System.Windows;
using System.Windows.Controls;


namespace LogReport.Views
{
    /// <summary>
    /// Interaction logic for BusyIndicatorControl.xaml
    /// </summary>
    public partial class BusyIndicatorControl : UserControl
    {
        private static readonly DependencyProperty _imageVisibilityProperty=
            DependencyProperty.Register("ImageVisibility",typeof(Visibility),
            typeof(BusyIndicatorControl),
            new FrameworkPropertyMetadata(VisibilityChangedCallback));



        public BusyIndicatorControl()
        {
            InitializeComponent();
        }

        public Visibility ImageVisibility
        {
            get { return (Visibility)GetValue(_imageVisibilityProperty); }
            set { SetValue(_imageVisibilityProperty, value); }
        }

        /// <summary>
        /// Runs only when the value changes, so the registered default never reaches _image by this
        /// path.
        /// </summary>
        private static void VisibilityChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var control = o as BusyIndicatorControl;
            if (control!=null)
            {
                control._image.Visibility = (Visibility)e.NewValue; 
            }

        }
    }
}
