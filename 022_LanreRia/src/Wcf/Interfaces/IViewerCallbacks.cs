/*
 * Callback contract of IServerCallbacks, with which the service pushes an image as bytes, a camera
 * index or a close request to its client, each one-way.
 */
namespace LanreRia.Wcf.Interfaces 
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public interface IViewerCallbacks 
    {
        [OperationContract(IsOneWay = true)] void CloseLiveViewer();
        [OperationContract(IsOneWay = true)] void TransferNewImage(byte[] imagearray);
        [OperationContract(IsOneWay = true)] void SetCurrentCam (int cam);
    }
}
