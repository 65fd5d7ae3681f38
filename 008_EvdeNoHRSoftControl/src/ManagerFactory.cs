/*
 * Hands out one shared object per manager interface. Each getter fetches its manager from that
 * class's own static Instance property on the first read and caches it in a static field: the data
 * manager comes from SqlDataManager, and the others come from the classes of the same name in this
 * namespace. The cache fields are static, so every ManagerFactory object, including subclass
 * objects, shares them. A value stored through a setter is what every later read returns, from any
 * caller. Subclasses can swap managers by overriding the virtual getters or by using the protected
 * setters.
 */
using log4net;
using System.Reflection;
using EvdeNo.Common.Interfaces;
using EvdeNo.HRSoftControl.Interfaces;
using EvdeNo.SelreVan;

namespace EvdeNo.HRSoftControl
{
    public class ManagerFactory : IManagerFactory
    {
        /// <summary>
        /// The logger is named after the declaring type, so this class's messages carry its full
        /// type name in log output.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each cache starts as null, which means the manager has not been fetched yet; a getter
        /// fetches it again as long as its field is still null.
        /// </summary>
        private static IDataManager _dataManager;
        private static IManagerFactory _instance;
        private static IUserManager _userManager;
        private static IWorkflowManager _workflowManager;
        private static ISolderManager _solderManager;
        private static IMotionControlManager _motionControlManager;
        private static IImageProcessingManager _imageProcessingManager;
        private static IComponentManager _componentManager;
        private static IProfileManager _profileManager;
        private static IConfigurationManager _configurationManager;

        /// <summary>
        /// The constructor is protected, so outside code must go through Instance, while subclasses
        /// can still be constructed; building a subclass object does not change what Instance
        /// returns.
        /// </summary>
        protected ManagerFactory()
        {}

        public static IManagerFactory Instance
        {
            get 
            {
                // The first read creates the object and later reads return the same one; _instance
                // is assigned only here.
                if (_instance == null)
                {
                    _logger.Debug("Create new instance.");
                    _instance = new ManagerFactory();
                }

                return _instance; 
            }
            
        }

        public virtual IDataManager DataManager
        {
            get
            {
                if (_dataManager == null)
                {
                    _logger.Debug("Get a instance of DataManager");
                    // If SqlDataManager.Instance gives null, nothing is cached and the next read
                    // asks again.
                    _dataManager = SqlDataManager.Instance;
                }

                return _dataManager;
            }
            // Unlike the other managers, this setter is public; assigning null makes the next read
            // fetch from SqlDataManager again.
            set { _dataManager = value; }
        }

        public virtual IUserManager UserManager
        {
            get
            {
                if (_userManager == null)
                {
                    _logger.Debug("Get a instance of UserManager");
                    _userManager = EvdeNo.HRSoftControl.UserManager.Instance;
                }

                return _userManager;
            }
            // The protected setter writes the shared static field, so a replacement made through
            // any subclass object is seen by every caller, including code holding the plain
            // Instance.
            protected set { _userManager = value; }
        }

        public virtual IWorkflowManager WorkflowManager
        {
            get
            {
                if (_workflowManager == null)
                {
                    _logger.Debug("Get a instance of WorkflowManager");
                    _workflowManager = EvdeNo.HRSoftControl.WorkflowManager.Instance;
                }

                return _workflowManager;
            }
            protected set { _workflowManager = value; }
        }

        public virtual IMotionControlManager MotionControlManager
        {
            get
            {
                if (_motionControlManager == null)
                {
                    _logger.Debug("Get a instance of MotionControlManager");
                    _motionControlManager = EvdeNo.HRSoftControl.MotionControlManager.Instance;
                }

                return _motionControlManager;
            }
            protected set { _motionControlManager = value; }
        }

        public virtual ISolderManager SolderManager
        {
            get
            {
                if (_solderManager == null)
                {
                    _logger.Debug("Get a instance of SolderManager");
                    _solderManager = EvdeNo.HRSoftControl.SolderManager.Instance;
                }

                return _solderManager;
            }
            protected set { _solderManager = value; }
        }

        /// <summary>
        /// Unlike the neighbouring properties, this getter is not virtual, so a subclass can
        /// replace the image-processing manager only through the protected setter.
        /// </summary>
        public IImageProcessingManager ImageProcessingManager
        {
            get
            {
                if (_imageProcessingManager == null)
                {
                    _logger.Debug("Get a instance of ImageProcessingManager");
                    _imageProcessingManager = EvdeNo.HRSoftControl.ImageProcessingManager.Instance;
                }

                return _imageProcessingManager;
            }
            protected set { _imageProcessingManager = value; }
        }

        public virtual IComponentManager ComponentManager
        {
            get
            {
                if (_componentManager == null)
                {
                    _logger.Debug("Get a instance of ComponentManager");
                    _componentManager = EvdeNo.HRSoftControl.ComponentManager.Instance;
                }

                return _componentManager;
            }
            protected set { _componentManager = value; }
        }

        public virtual IProfileManager ProfileManager
        {
            get
            {
                if (_profileManager == null)
                {
                    _logger.Debug("Get a instance of ProfileManager");
                    _profileManager = EvdeNo.HRSoftControl.ProfileManager.Instance;
                }

                return _profileManager;
            }
            protected set { _profileManager = value; }
        }

        public virtual IConfigurationManager ConfigurationManager
        {
            get
            {
                if (_configurationManager == null)
                {
                    _logger.Debug("Get a instance of ConfigurationManager");
                    _configurationManager = EvdeNo.HRSoftControl.ConfigurationManager.Instance;
                }

                return _configurationManager;
            }
            protected set { _configurationManager = value; }
        }
    }
}
