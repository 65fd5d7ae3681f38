/*
 * Defines a session-based service contract with IViewerCallbacks as its callback contract, so the
 * service can call back into its client. Every operation is one-way, so callers get no reply or
 * fault back. Besides session calls it carries three Live commands and a pair that sets or resets
 * a rectangle given by its top-left and bottom-right corners.
 */
namespace LanreRia.Wcf.Interfaces 
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [ServiceContract(Namespace = "http://www.pridanex.de/HrSoft/ViewerChanel/2013/01",
                      CallbackContract = typeof(IViewerCallbacks),
                      SessionMode = SessionMode.Required
                    )]
    public interface IServerCallbacks 
    {
        [OperationContract(IsOneWay = true)] void ActivateCallbacks();
        [OperationContract(IsOneWay = true)] void CloseSession();

        [OperationContract(IsOneWay = true)] void LiveTop();
        [OperationContract(IsOneWay = true)] void LiveBot();
        [OperationContract(IsOneWay = true)] void LiveRpc();

        [OperationContract(IsOneWay = true)] void SetRpcAoi(int topLeftX, int topLeftY, int bottomRightX, int bottomRightY);
        [OperationContract(IsOneWay = true)] void ResetRpcAoi();
    }
}
