/*
 * Exposes one instance of each manager interface through properties, so all managers are reachable
 * from one object.
 */
using EvdeNo.Common.Interfaces;

namespace EvdeNo.HRSoftControl.Interfaces
{
    public interface IManagerFactory
    {
        /// <summary>
        /// DataManager is the only member that can also be assigned.
        /// </summary>
        IDataManager DataManager { set; get; }
        IUserManager UserManager { get; }
        IWorkflowManager WorkflowManager { get; }
        ISolderManager SolderManager { get; }
        IMotionControlManager MotionControlManager { get; }
        IImageProcessingManager ImageProcessingManager { get; }
        IComponentManager ComponentManager { get; }
        IProfileManager ProfileManager { get; }
        IConfigurationManager ConfigurationManager { get; }   
    }
}
