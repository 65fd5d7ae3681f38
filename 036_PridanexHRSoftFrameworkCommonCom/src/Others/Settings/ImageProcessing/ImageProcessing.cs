/*
 * Serializable root of the image processing settings, holding the RPCCamera group and the
 * VisionBox group.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    public class ImageProcessing
    {
        #region Public Properties

        public RPCCamera RPCCamera { get; set; }

        public VisionBox VisionBox { get; set; }

        #endregion Public Properties
    }
}
