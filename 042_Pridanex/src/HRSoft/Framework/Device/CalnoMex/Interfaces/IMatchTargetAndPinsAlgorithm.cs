/*
 * Declares matching of a component image against a target image. The settings cover a target ROI
 * and search centre, a component ROI size, a rotation count, a MatchMethodType and a
 * TargetSegmentationType, alongside float RotationAngle, TranslationX and TranslationY and a
 * CvBox2D bounding box. Every member is a get/set property.
 */
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using OpenCvSharp;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces
{
    public interface IMatchTargetAndPinsAlgorithm : IPridanexIPAlgorithmBase
    {
        CvBox2D ComponentBoundingBox { get; set; }
        IplImage ComponentImage { get; set; }
        CvSize ComponentROISize { get; set; }
        int ComponentSearchRotations { get; set; }
        MatchMethodType MatchMethod { get; set; }
        float RotationAngle { get; set; }
        IplImage TargetImage { get; set; }
        CvRect TargetROI { get; set; }
        CvPoint TargetSearchCenter { get; set; }
        TargetSegmentationType TargetSegmentation { get; set; }
        float TranslationX { get; set; }
        float TranslationY { get; set; }
    }
}
