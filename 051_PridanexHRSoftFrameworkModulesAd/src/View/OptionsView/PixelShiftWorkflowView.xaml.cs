namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.View.OptionsView
{
    /// <summary>
    /// Pixel-shift workflow page of 047's PixelShiftWorkflowViewModel: its step groups with the current hint, and abort, previous and next.
    /// </summary>
    public partial class PixelShiftWorkflowView
    {
        public PixelShiftWorkflowView()
        {
            InitializeComponent();
        }
    }
}
