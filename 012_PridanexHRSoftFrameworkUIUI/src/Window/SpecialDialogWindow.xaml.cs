using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Pridanex.HRSoft.Framework.UI.UI.Window
{
    /// <summary>
    /// Window for the feedback, report and progress view models: runs their WindowLoadedCommand
    /// once shown and closes once they set CloseWindow.
    /// </summary>
    public partial class SpecialDialogWindow
    {
        private static readonly DependencyProperty CloseWindowProperty = DependencyProperty.Register(
            "CloseWindow", typeof(bool), typeof(SpecialDialogWindow),
            new PropertyMetadata(false, (d, e) =>
            {
                var window = (SpecialDialogWindow)d;
                if ((bool)e.NewValue && window.IsLoaded)
                {
                    window.Close();
                }
            }));

        private static readonly DependencyProperty WindowLoadedCommandProperty = DependencyProperty.Register(
            "WindowLoadedCommand", typeof(ICommand), typeof(SpecialDialogWindow));

        public SpecialDialogWindow()
        {
            InitializeComponent();
            SetBinding(CloseWindowProperty, new Binding("CloseWindow"));
            SetBinding(WindowLoadedCommandProperty, new Binding("WindowLoadedCommand"));
            Loaded += (s, e) => ((ICommand)GetValue(WindowLoadedCommandProperty))?.Execute(null);
        }
    }
}
