/*
 * Contract for checking whether the current user can write a directory.
 */
namespace ConfigurationManagerModel.Interfaces
{
    public interface IIsDirectoryWritsbleService
    {
        bool IsDirectoryWritable(string path);
    }
}
