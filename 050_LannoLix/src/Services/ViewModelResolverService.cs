using System;
using System.Collections.Generic;
using System.Reflection;

namespace LannoLix.Services
{
    /// <summary>
    /// Hands out one view model per type, created on the first request, so the window and the
    /// services share the same instance.
    /// </summary>
    public class ViewModelResolverService
    {
        private static readonly Lazy<ViewModelResolverService> MySingleton = new Lazy<ViewModelResolverService>(() => new ViewModelResolverService());

        private readonly Dictionary<Type, object> _viewModels = new Dictionary<Type, object>();

        public static ViewModelResolverService Instance
        {
            get
            {
                return MySingleton.Value;
            }
        }

        /// <summary>
        /// Returns null when the view model cannot be created; the error is logged.
        /// </summary>
        public object Resolve(Type viewModelType)
        {
            lock (_viewModels)
            {
                object viewModel;
                if (_viewModels.TryGetValue(viewModelType, out viewModel))
                    return viewModel;

                try
                {
                    viewModel = Activator.CreateInstance(viewModelType);
                }
                catch (Exception e)
                {
                    LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
                    return null;
                }

                _viewModels.Add(viewModelType, viewModel);
                return viewModel;
            }
        }
    }
}
