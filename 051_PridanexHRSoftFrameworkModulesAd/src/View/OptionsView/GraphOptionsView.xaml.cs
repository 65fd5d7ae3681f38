namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.View.OptionsView
{
    /// <summary>
    /// Chart options page: visibility, thickness and colour of each chart of GraphOptionsViewModel.
    /// </summary>
    public partial class GraphOptionsView
    {
        public GraphOptionsView()
        {
            InitializeComponent();
        }
    }
}
