/*
 * Passes autofocus calibration images and focus scores from the HR550 teach-in manager to bindable
 * view-model properties. The constructor subscribes NewImagesReceived to the manager's
 * ImagesChanged event. Each event then overwrites all six image properties and both focus values,
 * and each value is rounded to two decimals first. The finalizer removes that subscription. No
 * other member of this class writes the fields. Between events the properties hold the latest
 * event's data, and before the first event the images are null and the values are zero.
 */
#region Imports

using System;
using System.Reflection;
using System.Windows.Media.Imaging;

using Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;
using Pridanex.HRSoft.HR550.HRSoftControl.Manager;

using log4net;

#endregion

namespace Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.TeachIn.TeachInstepViewModels.VisionBoxTeachIn
{
    public class AutoFocus3_4TeachInStepViewModelcs : BaseWorkflowStepViewModel
    {
        /// <summary>
        /// Null when the injected manager is not a TeachInProcessManagerHR550; the constructor and
        /// the finalizer both check for that.
        /// </summary>
        private readonly TeachInProcessManagerHR550 _teachInManager;
        private BitmapSource _bestBackgroundImage;
        private BitmapSource _bestFocusImage;
        /// <summary>
        /// The best and current focus scores are stored here already rounded to two decimals by
        /// NewImagesReceived.
        /// </summary>
        private double _bestFocusValue;
        private BitmapSource _bestForegroundImage;
        private BitmapSource _currentBackgroundImage;
        private BitmapSource _currentFocusImage;
        private double _currentFocusValue;
        private BitmapSource _currentForegroundImage;

        /// <summary>
        /// Accepts the general workflow manager interface but works only with the HR550 manager
        /// type; for any other implementation the as-cast gives null instead of throwing.
        /// </summary>
        public AutoFocus3_4TeachInStepViewModelcs(Framework.Common.HRSoftControl.Interfaces.IWorkflowManager teachInManager)
        {
            _teachInManager = teachInManager as TeachInProcessManagerHR550;

            // With a null cast result no event is subscribed, so this step never receives images
            // and its properties keep their default values.
            if (_teachInManager == null)
            {
                return;
            }

            _teachInManager.ImagesChanged += NewImagesReceived;
        }

        /// <summary>
        /// Unsubscribes from ImagesChanged when the object is finalized; the null check matches the
        /// constructor's early return, where nothing was subscribed.
        /// </summary>
        ~AutoFocus3_4TeachInStepViewModelcs()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Finalizing utoFocus3_4TeachInStepViewModelcs");
            }

            if (_teachInManager != null)
            {
                _teachInManager.ImagesChanged -= NewImagesReceived;
            }
        }

        public BitmapSource BestBackgroundImage
        {
            get
            {
                return _bestBackgroundImage;
            }
            set
            {
                SetProperty(ref _bestBackgroundImage, value);
            }
        }
        public BitmapSource BestFocusImage
        {
            get
            {
                return _bestFocusImage;
            }
            set
            {
                SetProperty(ref _bestFocusImage, value);
            }
        }
        public double BestFocusValue
        {
            get
            {
                return _bestFocusValue;
            }
            set
            {
                SetProperty(ref _bestFocusValue, value);
            }
        }
        public BitmapSource BestForegroundImage
        {
            get
            {
                return _bestForegroundImage;
            }
            set
            {
                SetProperty(ref _bestForegroundImage, value);
            }
        }
        public BitmapSource CurrentBackgroundImage
        {
            get
            {
                return _currentBackgroundImage;
            }
            set
            {
                SetProperty(ref _currentBackgroundImage, value);
            }
        }
        public BitmapSource CurrentFocusImage
        {
            get
            {
                return _currentFocusImage;
            }
            set
            {
                SetProperty(ref _currentFocusImage, value);
            }
        }
        public double CurrentFocusValue
        {
            get
            {
                return _currentFocusValue;
            }
            set
            {
                SetProperty(ref _currentFocusValue, value);
            }
        }
        public BitmapSource CurrentForegroundImage
        {
            get
            {
                return _currentForegroundImage;
            }
            set
            {
                SetProperty(ref _currentForegroundImage, value);
            }
        }

        /// <summary>
        /// Copies every image from the event arguments as it is, so a null image in the event
        /// clears the matching property instead of keeping the previous one.
        /// </summary>
        private void NewImagesReceived(object sender, FocusCalibrationEventArgs e)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"New image is arrived during pixel shift work flow process.");
            }

            BestBackgroundImage = e.BestBackgroundFocusImage;
            BestForegroundImage = e.BestForegroundFocusImage;
            CurrentBackgroundImage = e.CurrentBackgroundFocusImage;
            CurrentForegroundImage = e.CurrentForegroundFocusImage;
            BestFocusImage = e.BestFocusImage;
            CurrentFocusImage = e.CurrentFocusImage;
            // Rounds with Math.Round's default mode to two decimals; for example, a score of
            // 12.3456 is stored as 12.35.
            BestFocusValue = Math.Round(e.BestFocusValue, 2);
            CurrentFocusValue = Math.Round(e.CurrentFocusValue, 2);
        }

        /// <summary>
        /// Shared static logger for this class, named after the declaring type that reflection
        /// finds.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
