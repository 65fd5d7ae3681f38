/*
 * Serializable wrapper whose only content is the RPCCamera Common settings group.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    public class RPCCamera
    {
        public RPCCameraCommonValues Common { get; set; }
    }
}
