using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;

namespace Pridanex.HRSoft.HR550.HRSoftControl
{
    // This file contains the cameras of the HR550 (vision box and RPC)
    internal sealed class CalnoMexStateHr550 : ICalnoMexState
    {
        public CalnoMexStateHr550(IPridanexCamera visionBox, IPridanexCamera rpcCamera)
        {
            VisionBox = visionBox;
            RpcCamera = rpcCamera;
        }

        public IPridanexCamera RpcCamera { get; }

        public IPridanexCamera VisionBox { get; }
    }
}
