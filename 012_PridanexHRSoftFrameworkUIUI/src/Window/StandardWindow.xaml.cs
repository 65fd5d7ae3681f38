using System.Windows;
using System.Windows.Data;

namespace Pridanex.HRSoft.Framework.UI.UI.Window
{
    /// <summary>
    /// Frame of a StandardWindowViewModel: shows its CurrentContent and closes once the content
    /// sets CloseWindow.
    /// </summary>
    public partial class StandardWindow
    {
        private static readonly DependencyProperty CloseWindowProperty = DependencyProperty.Register(
            "CloseWindow", typeof(bool), typeof(StandardWindow),
            new PropertyMetadata(false, (d, e) =>
            {
                var window = (StandardWindow)d;
                if ((bool)e.NewValue && window.IsLoaded)
                {
                    window.Close();
                }
            }));

        public StandardWindow()
        {
            InitializeComponent();
            SetBinding(CloseWindowProperty, new Binding("CurrentContent.CloseWindow"));
        }
    }
}
