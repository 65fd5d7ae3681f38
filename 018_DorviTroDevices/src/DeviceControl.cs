/*
 * Empty WinForms user control whose constructor only builds its designer-generated layout.
 */
using System.Windows.Forms;

namespace DorviTro.Devices
{
    public partial class DeviceControl : UserControl
    {
        public DeviceControl()
        {
            InitializeComponent();
        }
    }
}
