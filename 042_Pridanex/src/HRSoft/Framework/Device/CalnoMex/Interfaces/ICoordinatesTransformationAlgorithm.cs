/*
 * Declares conversions between coordinate frames: the top and bottom Glas images, the bottom
 * pin-detection image and motor coordinates. Each Prepare method pairs a Bitmap with a PointF
 * motor position and a MotorPositionsOnGlasType tag. All Calculate methods return void, and the
 * three that end in motor coordinates take no bitmap. The fiducial start and end Points for top
 * and bottom, together with the TopCamGlas and BottomCamGlas bitmaps, are settable properties.
 */
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using System.Drawing;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces
{
    public interface ICoordinatesTransformationAlgorithm : IPridanexIPAlgorithmBase
    {
        Bitmap BottomCamGlasBitmap { get; set; }
        Point FiducialsBottomEndPoint { get; set; }
        Point FiducialsBottomStartPoint { get; set; }
        Point FiducialsTopEndPoint { get; set; }
        Point FiducialsTopStartPoint { get; set; }
        Bitmap TopCamGlasBitmap { get; set; }

        void CalculateBottomGlasCoordinatesToBottomPinDetectionCoordinates(Bitmap processBitmap);

        void CalculateBottomGlasCoordinatesToMotorCoordinates();

        void CalculateBottomGlasCoordinatesToTopGlasCoordinates(Bitmap processBitmap);

        void CalculateBottomPinDetectionCoordinatesToBottomGlasCoordinates(Bitmap processBitmap);

        void CalculateBottomPinDetectionCoordinatesToMotorCoordinates();

        void CalculateBottomPinDetectionCoordinatesToTopImageCoordinates(Bitmap processBitmap);

        void CalculateTopGlasCoordinatesToBottomGlasCoordinates(Bitmap processBitmap);

        void CalculateTopGlasCoordinatesToBottomPinDetectionCoordinates(Bitmap processBitmap);

        void CalculateTopGlasCoordinatesToMotorCoordinates();

        void PrepareBottomGlasImageMotorCoordinatesPair(Bitmap processBitmap, PointF motorPos, MotorPositionsOnGlasType motorPosType);

        void PrepareBottomPinDetectionImageMotorCoordinatesPair(Bitmap processBitmap, PointF motorPos, MotorPositionsOnGlasType motorPosType);
    }
}
