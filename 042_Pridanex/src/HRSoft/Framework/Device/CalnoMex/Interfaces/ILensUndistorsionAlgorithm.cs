/*
 * Declares lens undistortion on Bitmaps. A fiducial pattern is described by row and column counts
 * and a start and end Point, and the parameters can be read from or stored on the camera.
 * UndistortImage takes focal lengths and centre offsets in pixels plus four distortion
 * coefficients, K1 to K4, and returns a Bitmap.
 */
using Pridanex.HRSoft.Framework.Device.CalnoMex.Events;
using System.Drawing;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces
{
    public interface ILensUndistorsionAlgorithm : IPridanexIPAlgorithmBase
    {
        #region Properties

        Bitmap InputImage { get; set; }

        int NumberOfFiducialsInCol { get; set; }

        int NumberOfFiducialsInRow { get; set; }

        Bitmap OutputImage { get; set; }

        Point PatternEndPoint { get; set; }

        Point PatternStartPoint { get; set; }

        #endregion

        #region Methods

        void ReadParametersFromCamera();

        void StoreParametersOnCamera();

        Bitmap UndistortImage(Bitmap distortedImage,
            double focalLengthXinPix, double focalLengthYinPix,
            double centerOffsetXinPix, double centerOffsetYinPix,
            double distortionParamK1, double distortionParamK2, double distortionParamK3, double distortionParamK4);

        #endregion
    }
}
