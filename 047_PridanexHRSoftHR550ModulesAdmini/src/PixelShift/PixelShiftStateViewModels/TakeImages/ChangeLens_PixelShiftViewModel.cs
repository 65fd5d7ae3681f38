/*
 * Workflow-step view model that picks an illustration for the current camera lens. Each time the
 * step is navigated to, it reads the lens type from the system board control manager and exposes a
 * matching packed resource image through CameraLenseImage. The image is chosen only on navigation
 * and is not changed afterwards.
 */
using System;
using System.Reflection;
using System.Windows.Media.Imaging;

using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;

using log4net;

using Microsoft.Practices.Prism.Regions;

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.PixelShift.PixelShiftStateViewModels.TakeImages
{
  public class ChangeLens_PixelShiftViewModel : BaseWorkflowStepViewModel
  {
    #region Dependencies

    private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;

    #endregion

    #region Private
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    #endregion
    /// <summary>
    ///   Creates a new instance of the <see cref="ChangeLens_PixelShiftViewModel" /> class.
    /// </summary>
    /// <param name="systemBoardControlManager"></param>
    public ChangeLens_PixelShiftViewModel(IPridanexSystemBoardControlManager systemBoardControlManager)
    {
      _systemBoardControlManager = systemBoardControlManager;
    }

    #region Properties

    /// <summary>
    /// Assigned only in OnNavigatedTo, through a plain private setter rather than a notifying one.
    /// </summary>
    public BitmapSource CameraLenseImage { get; private set; }

    #endregion

    #region Methods

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
      if (Logger.IsDebugEnabled)
      {
        Logger.Debug("Different illustration will be used according to the current optic");
      }

      // If the manager is null, the null-conditional chain yields null, which is not Lens70X70, so
      // the else branch runs. Lens70X70 selects the wide illustration, and every other lens type
      // selects the tele illustration.
      if (_systemBoardControlManager?.SystemBoardState.CameraLens == ObjectLensType.Lens70X70)
      {
        CameraLenseImage = new BitmapImage(new Uri("pack://application:,,,/Pridanex.HRSoft.Framework.UI.Data;component/Resources/PixelShiftImages/ChangeCameraLenseToWide.png"));
      }
      else
      {
        CameraLenseImage = new BitmapImage(new Uri("pack://application:,,,/Pridanex.HRSoft.Framework.UI.Data;component/Resources/PixelShiftImages/ChangeCameraLenseToTele.png"));
      }
    }

    #endregion
  }
}
