/*
 * Contract for listing the information files found at a location.
 */
using System.Collections.Generic;

namespace ConfigurationManagerModel.Interfaces
{
    public interface IInformationManager
    {
        List<string> CollectInformation(string infoLocation);
    }
}
