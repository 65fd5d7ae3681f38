/*
 * Serializable pair of flags that select horizontal and vertical flipping of an image.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    public class Flip
    {
        #region Public Properties

        public bool Horizontal { get; set; }
        public bool Vertical { get; set; }

        #endregion Public Properties
    }
}
