namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.View.OptionsView
{
    /// <summary>
    /// General options page: language, temperature-rate unit, software version, database connection, pixel-shift values and the PCB temperature display chart of HRSoftOptionsViewModel.
    /// </summary>
    public partial class HRSoftOptionsView
    {
        public HRSoftOptionsView()
        {
            InitializeComponent();
        }
    }
}
