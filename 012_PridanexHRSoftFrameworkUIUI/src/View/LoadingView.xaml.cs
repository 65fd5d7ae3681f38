namespace Pridanex.HRSoft.Framework.UI.UI.View
{
    /// <summary>
    /// Overlay that dims the main window while a modal dialog or a long action runs; shows the
    /// LoadingViewModel's message when one is set as DataContext.
    /// </summary>
    public partial class LoadingView
    {
        public LoadingView()
        {
            InitializeComponent();
        }
    }
}
