namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.View.OptionsView
{
    /// <summary>
    /// Pixel-shift workflow page of 047's PixelShiftWorkflowViewModel: its step groups with the current hint, the current step (templates in 047), and abort, previous and next.
    /// </summary>
    public partial class PixelShiftWorkflowView
    {
        public PixelShiftWorkflowView()
        {
            InitializeComponent();
        }
    }
}
