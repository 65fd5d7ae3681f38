/*
 * Builds the HR550 version of the component manager. The constructor hands the workflow, system
 * board, image processing, motion and solder managers to the base class. It then publishes each
 * manager's state object in the Unity container, so other code can resolve the device states
 * directly. Finally it combines the system board and motion states, cast to their HR550 types,
 * with the event aggregator into a rework device kept in a field.
 */
using System.Reflection;
using Microsoft.Practices.Unity;
using log4net;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;

namespace Pridanex.HRSoft.HR550.HRSoftControl.Manager
{
    /// <summary>
    /// This class is the device specific extension of ComponentManager. 
    /// </summary>
    public class ComponentManagerHr550 : ComponentManager
    {
        #region PRIVATE VARIABLES

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Built once in the constructor. It holds the HR550-typed system board and motion states
        /// together with the event aggregator.
        /// </summary>
        private readonly PridanexReworkDeviceHr550 _reworkDevice;

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// RegisterInstance makes every later resolve of each state interface return the same
        /// object the corresponding manager holds, not a fresh instance.
        /// </summary>
        public ComponentManagerHr550(IWorkflowManager workflowManager, 
                                     IPridanexSystemBoardControlManager systemBoardControlManager, 
                                     ICalnoMexControlManager imageProcessingControlManager, 
                                     IPridanexMotionControlManager motionControlManager, 
                                     ISolderManager solderManager, 
                                     IEventAggregator eventAggregator,
                                     IUnityContainer container) :
                                     base(workflowManager, 
                                          systemBoardControlManager, 
                                          imageProcessingControlManager,
                                          motionControlManager,
                                          solderManager)
        {
            // Register device specific instances
            container.RegisterInstance<IPridanexSystemBoardState>(systemBoardControlManager.SystemBoardState);

            container.RegisterInstance<IPridanexMotionControlState>(motionControlManager.MotionControlState);

            // The image processing manager's state is published under the CalnoMex state
            // interface.
            container.RegisterInstance<ICalnoMexState>(imageProcessingControlManager.ImageProcessingState);

            // Create rework device object
            _reworkDevice = new PridanexReworkDeviceHr550(eventAggregator, systemBoardControlManager.SystemBoardState as PridanexSystemBoardStateHr550, motionControlManager.MotionControlState as PridanexMotionControlStateHr550);

            // The message is only built and written when debug logging is enabled.
            if (Logger.IsDebugEnabled) Logger.Debug($@"Device {@"HR550"} is initialized.");
        }

        #endregion
    }
}
