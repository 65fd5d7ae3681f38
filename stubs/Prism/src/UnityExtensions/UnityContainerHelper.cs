// Stand-in for Prism 5's Microsoft.Practices.Prism.UnityExtensions.UnityContainerHelper (TryResolve).
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    public static class UnityContainerHelper
    {
        /// <summary>Resolves <typeparamref name="T"/>, or gives default(T) if the container cannot build it.</summary>
        public static T TryResolve<T>(this IUnityContainer container)
        {
            try
            {
                return (T)container.Resolve(typeof(T), null);
            }
            catch (ResolutionFailedException)
            {
                return default(T);
            }
        }
    }
}
