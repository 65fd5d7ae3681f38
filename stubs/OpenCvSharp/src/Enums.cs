// Stand-in for the enums of OpenCvSharp 2.x (C API constants); names of 2.x, values of OpenCV.
using System;

namespace OpenCvSharp
{
    /// <summary>IPL_DEPTH_*: bits per channel, sign flag in the top bit.</summary>
    public enum BitDepth
    {
        U8 = 8,
        S8 = unchecked((int)0x80000008),
        U16 = 16,
        S16 = unchecked((int)0x80000010),
        S32 = unchecked((int)0x80000020),
        F32 = 32,
        F64 = 64
    }

    /// <summary>CV_&lt;depth&gt;C&lt;channels&gt; matrix element types.</summary>
    public enum MatrixType
    {
        S32C1 = 4,
        F32C1 = 5,
        F64C1 = 6,
        F32C2 = 13,
        F64C2 = 14
    }

    /// <summary>CV_TM_*</summary>
    public enum MatchTemplateMethod
    {
        SqDiff = 0,
        SqDiffNormed = 1,
        CCorr = 2,
        CCorrNormed = 3,
        CCoeff = 4,
        CCoeffNormed = 5
    }

    /// <summary>CV_THRESH_*</summary>
    [Flags]
    public enum ThresholdType
    {
        Binary = 0,
        BinaryInv = 1,
        ToZero = 3,
        ToZeroInv = 4,
        Otsu = 8
    }

    /// <summary>CV_ADAPTIVE_THRESH_*</summary>
    public enum AdaptiveThresholdType
    {
        MeanC = 0
    }

    /// <summary>CV_&lt;src&gt;2&lt;dst&gt; color conversion codes.</summary>
    public enum ColorConversion
    {
        BgrToGray = 6,
        GrayToBgr = 8,
        GrayToRgb = 8,
        BgraToGray = 10
    }

    /// <summary>CV_SEQ_* element types and kinds.</summary>
    public enum SeqType
    {
        EltypePoint = 12,
        EltypePointXY32F = 13,
        Polygon = 20492
    }

    /// <summary>CV_INTER_* and CV_WARP_* flags.</summary>
    [Flags]
    public enum Interpolation
    {
        NearestNeighbor = 0,
        Linear = 1,
        FillOutliers = 8
    }

    /// <summary>CV_RETR_*</summary>
    public enum ContourRetrieval
    {
        External = 0,
        List = 1,
        CComp = 2,
        Tree = 3
    }

    /// <summary>CV_CHAIN_APPROX_*</summary>
    public enum ContourChain
    {
        ApproxSimple = 2,
        ApproxTC89KCOS = 4
    }

    /// <summary>Where CvSeq.PushMulti puts the elements.</summary>
    public enum InsertPosition
    {
        Back = 0
    }

    /// <summary>Line connectivity or anti-aliasing (CV_AA).</summary>
    public enum LineType
    {
        Link4 = 4,
        Link8 = 8,
        AntiAlias = 16
    }

    /// <summary>cvFlip's flip_mode.</summary>
    public enum FlipMode
    {
        X = 0,
        Y = 1,
        XY = -1
    }

    /// <summary>CV_CLOCKWISE</summary>
    public enum ConvexHullOrientation
    {
        Clockwise = 1
    }

    /// <summary>CV_BLUR_NO_SCALE, CV_BLUR, CV_GAUSSIAN, CV_MEDIAN, CV_BILATERAL</summary>
    public enum SmoothType
    {
        BlurNoScale = 0,
        Blur = 1,
        Gaussian = 2,
        Median = 3,
        Bilateral = 4
    }

    /// <summary>CV_HIST_ARRAY</summary>
    public enum HistogramFormat
    {
        Array = 0
    }

    /// <summary>CV_DIST_*</summary>
    public enum DistanceType
    {
        Fair = 5
    }

    /// <summary>cvFindHomography method: 0 (all points), CV_RANSAC.</summary>
    public enum HomographyMethod
    {
        Zero = 0,
        Ransac = 8
    }

    /// <summary>CV_FONT_HERSHEY_*</summary>
    public enum FontFace
    {
        HersheyPlain = 1,
        HersheyComplex = 3
    }

    /// <summary>CV_CMP_*</summary>
    public enum ArrComparison
    {
        Equal = 0
    }

    /// <summary>CV_HOUGH_GRADIENT</summary>
    public enum HoughCirclesMethod
    {
        Gradient = 3
    }

    /// <summary>cvCalibrateCamera2 flags.</summary>
    [Flags]
    public enum CalibrationFlag
    {
        Zero = 0
    }

    /// <summary>CV_POLY_APPROX_DP</summary>
    public enum ApproxPolyMethod
    {
        DP = 0
    }

    /// <summary>CV_STORAGE_*</summary>
    public enum FileStorageMode
    {
        Write = 1
    }

    /// <summary>Connectivity of a line iterator.</summary>
    public enum PixelConnectivity
    {
        Connectivity8 = 8
    }

    /// <summary>Sobel aperture size.</summary>
    public enum ApertureSize
    {
        Size1 = 1,
        Size3 = 3
    }

    /// <summary>Shape drawn by DrawMarker.</summary>
    public enum MarkerStyle
    {
        Cross = 0
    }
}
