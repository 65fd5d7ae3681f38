using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.HR550.HRSoftControl.Manager;

namespace Pridanex.HRSoft.HR550.HRSoftControl
{
    /// <summary>
    /// Creates the component manager of the HR550 with the managers registered in the container
    /// </summary>
    public class ComponentManagerFactoryHr550 : ComponentManagerFactory
    {
        public ComponentManagerFactoryHr550(IUnityContainer unityContainer) : base(unityContainer)
        {
        }

        public override IComponentManager CreateComponentManager()
        {
            return Container.Resolve<ComponentManagerHr550>();
        }
    }
}
