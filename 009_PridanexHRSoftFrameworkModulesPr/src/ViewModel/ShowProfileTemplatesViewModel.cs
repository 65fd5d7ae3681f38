/*
 * Lets the user pick one of the profile templates and produce a new profile from it. The
 * constructor pulls the template-type profiles from the profile manager, sorts them by name and
 * then reorders them into a fixed sequence of eight names. Confirm works on
 * SelectedProfileTemplate, which the view sets through binding: it round-trips the template
 * through serialization, clones the result with a new ID into NewProfile and closes the window.
 * Abort only closes the window.
 */
using Pridanex.HRSoft.Framework.Common.Common.Helpers;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.StandardWindow;
using Pridanex.HRSoft.Framework.UI.Utils.Commands;
using Microsoft.Practices.Prism.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI.ViewModel
{
    /// <summary>
    /// Callers read NewProfile after the window closes; it stays null when the user aborts.
    /// </summary>
    public class ShowProfileTemplatesViewModel : StandardWindowViewModelBase
    {
        // Logger
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IPridanexProfileManager _profileManager;
        private readonly IPridanexUserManager _userManager;

        #region Private Fields

        private IPridanexProfileEntity _newProfile;
        private List<IPridanexProfileEntity> _profileTemplateList;
        private IPridanexProfileEntity _selectedProfileTemplate;

        #endregion

        public ShowProfileTemplatesViewModel(IPridanexProfileManager profileManager, IPridanexUserManager userManager)
        {
            _profileManager = profileManager;
            _userManager = userManager;

            // The name sort is replaced straight after by CheckTemplateOrders, which keeps only
            // the eight named templates in its own order.
            ProfileTemplateList = (from profile in _profileManager.Profiles
                                  where profile.ProfileType == ProfileType.Template
                                  orderby profile.ProfileName ascending
                                  select profile).ToList();

            // Must run after ProfileTemplateList is filled, because it reads and then rewrites
            // that same list in place.
            CheckTemplateOrders();
            // The confirm command takes CanExecuteConfirmCommand as its guard, so it can only run
            // once a template is selected.
            ConfirmCommand = new RelayCommandAsync(ExecuteConfirmCommandAsync, CanExecuteConfirmCommand);
            AbortCommand = new DelegateCommand(ExecuteAbortCommand);

        }

        #region Bindings

        public ICommand AbortCommand
        {
            get;
        }

        public ICommand ConfirmCommand
        {
            get;
        }

        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        public IPridanexProfileEntity NewProfile
        {
            get => _newProfile;
            set
            {
                _newProfile = value;
                OnPropertyChanged(nameof(NewProfile));
            }
        }

        public List<IPridanexProfileEntity> ProfileTemplateList
        {
            get => _profileTemplateList;
            set
            {
                _profileTemplateList = value;
                OnPropertyChanged(nameof(ProfileTemplateList));
            }
        }

        public IPridanexProfileEntity SelectedProfileTemplate
        {
            get => _selectedProfileTemplate;
            set
            {
                _selectedProfileTemplate = value;
                OnPropertyChanged(nameof(SelectedProfileTemplate));
            }
        }

        #endregion

        #region Private Commands

        /// <summary>
        /// Keeps ExecuteConfirmCommandAsync from running with a null SelectedProfileTemplate, which
        /// it dereferences without a check.
        /// </summary>
        private bool CanExecuteConfirmCommand(object obj)
        {
            if (SelectedProfileTemplate == null)
            {
                return false;
            }
            return true;
        }

        #region The rearrangement of templates according to the customer's requirements

        //The right order can only be achieved after gathering the templates to a list,
        //wherefore CheckTemplateOrders() is needed after collecting them.

        private void CheckTemplateOrders()
        {

            if (ProfileTemplateList == null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Did not find the necessary profile templates from DB.");
                }
                return;
            }

            // Built separately and copied back at the end, because the lookups below still need
            // the original list.
            var orderedTemplates = new List<IPridanexProfileEntity>();

            // Each lookup takes the first template whose name matches exactly. With no match,
            // FirstOrDefault returns null and that null is still added, so the result always has
            // eight slots in this fixed order.
            var series1Template = ProfileTemplateList.FirstOrDefault(p => p.ProfileName == "LF basic – linear");
            orderedTemplates.Add(series1Template);

            var series2Template = ProfileTemplateList.FirstOrDefault(p => p.ProfileName == "LF basic – bended once");
            orderedTemplates.Add(series2Template);

            var series3Template = ProfileTemplateList.FirstOrDefault(p => p.ProfileName == "LF basic– bended twice");
            orderedTemplates.Add(series3Template);

            var series4Template = ProfileTemplateList.FirstOrDefault(p => p.ProfileName == "LF basic- soak zone");
            orderedTemplates.Add(series4Template);

            var series5Template = ProfileTemplateList.FirstOrDefault(p => p.ProfileName == "SnPb basic - linear");
            orderedTemplates.Add(series5Template);

            var series6Template = ProfileTemplateList.FirstOrDefault(p => p.ProfileName == "SnPb basic – bended once");
            orderedTemplates.Add(series6Template);

            var series7Template = ProfileTemplateList.FirstOrDefault(p => p.ProfileName == "SnPb basic – bended twice");
            orderedTemplates.Add(series7Template);

            var series8Template = ProfileTemplateList.FirstOrDefault(p => p.ProfileName == "SnPb basic – soak zone");
            orderedTemplates.Add(series8Template);

            // Clearing the existing list and refilling it raises no change notification, because
            // the ProfileTemplateList setter is not called. Templates that matched none of the
            // eight names are dropped here.
            ProfileTemplateList.Clear();

            ProfileTemplateList.AddRange(orderedTemplates);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("The 8 profile templates are prepared with the right order.");
            }
        }

        #endregion

        private void ExecuteAbortCommand()
        {
            CloseWindow = true;
        }

        private async Task ExecuteConfirmCommandAsync()
        {
            // The selected template is turned into its serialized form and read back, and only
            // that read-back object is used below.
            var profileTemplateSerialized = SelectedProfileTemplate.Serialize();

            // The cast throws InvalidCastException if Deserialize returns any other
            // IPridanexProfileEntity type.
            var deserializedProfile = (PridanexProfileEntity)SelectedProfileTemplate.Deserialize(profileTemplateSerialized);

            // ConfigureAwait(true) resumes on the captured context, so the NewProfile change
            // notification and CloseWindow run on the UI thread.
            NewProfile = await CloneEntityHelper.CloneProfileWithNewIDAsync(deserializedProfile).ConfigureAwait(true);

            // The window is closed only after NewProfile is set, so NewProfile is already filled
            // when the window closes.
            CloseWindow = true;
            if (Logger.IsDebugEnabled) 
            {
                Logger.Debug($"A new profile is cloned by using this profile'{deserializedProfile.ProfileName}'as template.");
            }

        }

        #endregion
    }
}
