/*
 * Read-only name and port that identify a camera.
 */
namespace ImageProcessingControl.Interfaces
{
    public interface ICameraInformation
    {
        string Name { get; }
        int Port { get; }
    }
}
