/*
 * Gathers the system board, motion and image processing controller singletons behind one lazily
 * created instance, and runs them through init, connect and disconnect in a fixed order. The
 * simulation flags are read from application settings when the instance is built. Init must
 * succeed before StartConnection does any work. Each phase calls the controllers in sequence and
 * combines the results with &&, so the first false result skips the remaining controllers. When
 * the system-board simulation flag is set, Init swaps in a simulation controller and forces the
 * whole init chain to run again.
 */
using EvdeNo.Common.Interfaces;
using EvdeNo.HRSoftControl.Interfaces;
using EvdeNo.HRSoftControl.Properties;
using EvdeNo.MotionControl;
using EvdeNo.SystemBoardControl;
using log4net;

namespace EvdeNo.HRSoftControl
{
    public class ComponentManager : IComponentManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region member
        /// <summary>
        /// Backing field for Instance; it stays null until the first access creates the manager.
        /// </summary>
        private static IComponentManager _instance;
        #endregion

        #region constructor
        /// <summary>
        /// Protected, so outside code obtains the manager through Instance. The controller
        /// properties are filled from their own singletons here, before Init can replace the system
        /// board one.
        /// </summary>
        protected ComponentManager()
        {
            SimulationModeSystemBoard = Settings.Default.SimulationModeSystemBoardController;
            SimulationModeMotionControl = Settings.Default.SimulationModeMotionControlController;
            SimulationModeImageProcessing = Settings.Default.SimulationModeImageProcessingController;

            _logger.Debug("Get the Instance of SystemBoardController!");
            SystemBoardController = EvdeNo.SystemBoardControl.SystemBoardController.Instance;
            _logger.Debug("Get the Instance of MotionController!");
            MotionController = EvdeNo.MotionControl.MotionController.Instance;
            _logger.Debug("Get the Instance of ImageProcessingController!");
            ImageProcessingController = ImageProcessingControl.ImageProcessingController.Instance;
        }
        #endregion

        #region singleton
        /// <summary>
        /// Builds the manager on first access through ??, then returns that same object on every
        /// later call.
        /// </summary>
        public static IComponentManager Instance { get { return _instance ?? (_instance = new ComponentManager()); } }
        #endregion

        #region Implementation of IComponentManager
        public bool Initialized { get; protected set; }

        public IPridanexController SystemBoardController { get; protected set; }
        public IPridanexController MotionController { get; protected set; }
        public IPridanexController ImageProcessingController { get; protected set; }

        /// <summary>
        /// A true Initialized skips the init chain and returns true without calling the controllers
        /// again. Setting the system-board simulation flag resets Initialized, so the chain always
        /// reruns with the simulation controller. Controllers run in the order system board,
        /// motion, image processing. Because of &amp;&amp;, a false result skips the rest: if
        /// SystemBoardController.Init returns true and MotionController.Init returns false,
        /// ImageProcessingController.Init is never called and Init returns false.
        /// </summary>
        public virtual bool Init()
        {
            if (SimulationModeSystemBoard)
            {
                _logger.Warn("Simulation of SystemBoardController used!!!");
                SystemBoardController = SimulationOfSystemBoardController.Instance;
                Initialized = false;
            }
            if (!Initialized)
            {
                Initialized = SystemBoardController.Init();
                Initialized = Initialized && MotionController.Init();
                Initialized = Initialized && ImageProcessingController.Init();
            }

            return Initialized;
        }

        /// <summary>
        /// If Init has not succeeded, this logs an error and returns false without touching any
        /// controller. Otherwise the controllers connect in the same order as Init, stopping at the
        /// first failure.
        /// </summary>
        public bool StartConnection()
        {
            var connectionResult = false;
            if (!Initialized)
            {
                _logger.Error("Not initialized!");
            }
            else
            {
                connectionResult = SystemBoardController.StartConnection();
                connectionResult = connectionResult && MotionController.StartConnection();
                connectionResult = connectionResult && ImageProcessingController.StartConnection();

            }
            return connectionResult;
        }

        /// <summary>
        /// Does not check Initialized. Once one StopConnection returns false, the StopConnection
        /// calls for the later controllers are skipped.
        /// </summary>
        public bool StopConnection()
        {
            var result = SystemBoardController.StopConnection();
            result = result && MotionController.StopConnection();
            result = result && ImageProcessingController.StopConnection();
            return result;
        }

        public bool SimulationModeSystemBoard { get; set; }
        public bool SimulationModeMotionControl { get; set; }
        public bool SimulationModeImageProcessing { get; set; }
        #endregion
    }
}
