namespace Pridanex.HRSoft.Framework.Modules.Rework.Window
{
    /// <summary>
    /// Window for the enlarged RPC camera image; its content (a SplitOpticViewer) is set by the step view models.
    /// </summary>
    public partial class RPCCameraWindow
    {
        public RPCCameraWindow()
        {
            InitializeComponent();
        }
    }
}
