/*
 * Declares an algorithm over an input and output IplImage that exposes one fiducial rectangle and
 * a list of component rectangles as CvRect values.
 */
using OpenCvSharp;
using System.Collections.Generic;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces
{
    public interface ICreateComponentROIAlgorithm : IPridanexIPAlgorithmBase
    {
        List<CvRect> ComponentROIs { get; set; }
        CvRect FiducialROI { get; set; }
        IplImage InputImage { get; set; }
        IplImage OutputImage { get; set; }
    }
}
