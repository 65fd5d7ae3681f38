/*
 * Holds five injected managers and drives their shared lifecycle. InitializeAsync starts the
 * system board, motion control and workflow setups concurrently and reports success only when all
 * three succeed. Dispose releases all five managers and clears IsInitialized. Members are virtual,
 * so subclasses can replace either step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using log4net;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
    /// <summary>
    /// Component manager
    /// </summary>
    public abstract class ComponentManager : IComponentManager
    {
        private readonly ICalnoMexControlManager _imageProcessingControlManager;
        private readonly IPridanexMotionControlManager _motoControlManager;
        private readonly ISolderManager _solderManager;
        private readonly IPridanexSystemBoardControlManager _systemBoardControlManager;
        private readonly IWorkflowManager _workflowManager;
        /// <summary>
        /// One static logger for the class, named after ComponentManager, so subclasses log under
        /// the same name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="workflowManager">Workflow manager</param>
        /// <param name="systemBoardControlManager">System board manager</param>
        /// <param name="imageProcessingControlManager">Image processing board manager</param>
        /// <param name="motoControlManager">Motion control manager</param>
        /// <param name="solderManager">Solder manager</param>
        public ComponentManager(IWorkflowManager workflowManager, IPridanexSystemBoardControlManager systemBoardControlManager, ICalnoMexControlManager imageProcessingControlManager, IPridanexMotionControlManager motoControlManager, ISolderManager solderManager)
        {
            _workflowManager = workflowManager;
            _systemBoardControlManager = systemBoardControlManager;
            _imageProcessingControlManager = imageProcessingControlManager;
            _motoControlManager = motoControlManager;
            _solderManager = solderManager;
        }

        /// <summary>
        /// Is the Component manager initialized
        /// </summary>
        public virtual bool IsInitialized { get; protected set; }

        /// <summary>
        /// Disposes the component manager
        /// </summary>
        public virtual void Dispose()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Disposing component manager......");
            }
            
            // Managers are released one after another in this order. If one Dispose throws, the
            // later managers are not released and IsInitialized stays as it was.
            _motoControlManager.Dispose();
            _systemBoardControlManager.Dispose();
            _workflowManager.Dispose();
            _imageProcessingControlManager.Dispose();
            _solderManager.Dispose();

            // Reset after disposal so callers that check IsInitialized see the manager as
            // unusable.
            IsInitialized = false;
        }

        /// <summary>
        /// Initialize asynchronically Component manager
        /// </summary>
        public virtual async Task<bool> InitializeAsync()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Initializing component manager......");
            }

            // Only these three managers are initialized here. WhenAll waits for all three tasks.
            // If any of them throws, the await rethrows and IsInitialized keeps its previous
            // value. ConfigureAwait(false) lets the rest of the method run on a thread-pool
            // thread.
            bool[] results = await Task.WhenAll(_systemBoardControlManager.InitSystemControlBoardAsync(),
                                                _motoControlManager.InitMotionControlBoardAsync(),
                                                _workflowManager.InitializeWorkflowAsync()).ConfigureAwait(false);

            // True only when no result is false. For example, {true, false, true} gives false, and
            // {true, true, true} gives true.
            IsInitialized = results.Any(i => i == false) == false;

            return IsInitialized;
        }
    }
}
