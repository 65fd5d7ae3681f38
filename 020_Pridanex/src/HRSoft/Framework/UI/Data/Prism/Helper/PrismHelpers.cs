/*
 * Extension methods on Prism's IRegionManager that return quietly instead of failing when a region
 * or view is absent. Each one logs at debug level after it acts.
 */
using System;
using System.Linq;
using Pridanex.HRSoft.Framework.UI.UI.View;
using log4net;
using Microsoft.Practices.Prism.Regions;

namespace Pridanex.HRSoft.Framework.UI.Data.Prism.Helper
{
	public static class PrismHelpers
	{
		#region Fields

		private static readonly ILog Logger =
			LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion Fields

		#region Methods

		/// <summary>
		/// Returns without doing anything if the region does not exist or holds no matching view.
		/// </summary>
		public static void RemoveByName(this IRegionManager regionManager, string regionName, string viewName)
		{
			if (!regionManager.Regions.ContainsRegionWithName(regionName))
			{
				return;
			}

			var region = regionManager.Regions[regionName];
			// Matches on the simple runtime type name, case-sensitive, and removes only the first
			// match.
			var view = region.Views.FirstOrDefault(v => v.GetType().Name.Equals(viewName));

			if (view == null)
			{
				return;
			}

			region.Remove(view);

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"View '{viewName}' is removed from the region'{regionName}'");
			}
		}

		public static void SafeRequestNavigate(this IRegionManager regionManager, string regionName, string viewName,
			Func<object> getContentDelegate, NavigationParameters navParams = null)
		{
			// Does nothing, and does not call the delegate, when the region is missing or has no
			// Views collection.
			if (!regionManager.Regions.ContainsRegionWithName(regionName) ||
				regionManager.Regions[regionName]?.Views == null)
			{
				return;
			}

			// Calls the delegate once to get an instance whose type is compared;
			// getContentDelegate must not return null, because GetType is called on the result.
			var view = getContentDelegate.Invoke();
			// Registers the delegate only when no view of that type is already in the region, so
			// repeated calls do not add duplicate registrations.
			if (regionManager.Regions[regionName].Views.All(v => v.GetType() != view.GetType()))
			{
				regionManager.RegisterViewWithRegion(regionName, getContentDelegate);
			}

			if (navParams == null)
			{
				regionManager.RequestNavigate(regionName, viewName);
			}
			else
			{
				regionManager.RequestNavigate(regionName, viewName, navParams);
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Safe request navigated to the view '{viewName}' inside the region '{regionName}'");
			}
		}

		#endregion Methods
	}
}
