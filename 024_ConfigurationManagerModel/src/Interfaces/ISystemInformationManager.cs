/*
 * Contract for writing a system diagnostics report to a file path.
 */
namespace ConfigurationManagerModel.Interfaces
{
    public interface ISystemInformationManager
    {
        void WriteSystemInformation(string path);
    }
}
