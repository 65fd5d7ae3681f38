using System.Windows;

namespace Pridanex.HRSoft.HRSoft2
{
    /// <summary>
    /// Main window: the regions, the module navigation and the toolbar; its DataContext is the ShellViewModel.
    /// </summary>
    public partial class Shell : Window
    {
        public Shell()
        {
            InitializeComponent();
        }
    }
}
