/*
 * Contract for adding a resource dictionary by its Uri.
 */
using System;

namespace Pridanex.HRSoft.Framework.UI.Data.Services.ResourceService
{
    public interface IResourceService
    {
        void AddResourceDictionary(Uri resourceUri);
    }
}
