// Stand-in for Prism 5's Microsoft.Practices.Prism.Regions.NavigationContext and NavigationResult.
using System;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// One navigation request: its target and its parameters.
    /// </summary>
    public class NavigationContext
    {
        public NavigationContext(Uri uri, NavigationParameters navigationParameters)
        {
            Uri = uri;
            Parameters = navigationParameters ?? new NavigationParameters();
        }

        public Uri Uri { get; }

        public NavigationParameters Parameters { get; }
    }

    /// <summary>
    /// How a navigation request ended: Result true (done), false (refused or failed, see Error).
    /// </summary>
    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        public NavigationResult(NavigationContext context, Exception error)
        {
            Context = context;
            Error = error;
            Result = false;
        }

        public NavigationContext Context { get; }

        public bool? Result { get; }

        public Exception Error { get; }
    }
}
