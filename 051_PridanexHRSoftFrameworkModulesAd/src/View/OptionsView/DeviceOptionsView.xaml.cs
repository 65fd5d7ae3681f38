namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.View.OptionsView
{
    /// <summary>
    /// Device options page of a BaseDeviceOptionsViewModel: device type, connections, force sensor, temperature offsets, firmware update and the device commands (pixel shift on the HR550 page).
    /// </summary>
    public partial class DeviceOptionsView
    {
        public DeviceOptionsView()
        {
            InitializeComponent();
        }
    }
}
