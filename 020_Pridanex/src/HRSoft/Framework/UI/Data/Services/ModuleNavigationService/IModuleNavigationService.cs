/*
 * Contract for registering module entry points and navigating to the first one. Permission
 * defaults to "NoPermission" when it is omitted.
 */
using System;

namespace Pridanex.HRSoft.Framework.UI.Data.Services.ModuleNavigationService
{
    public interface IModuleNavigationService
    {
        void NavigateToFirstModule();

        void RegisterEntryPoint(string displayName, string regionName, string groupname, Type viewModelType,
            Type viewType, object icon, string permission = "NoPermission");
    }
}
