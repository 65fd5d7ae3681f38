using System;
using System.Collections.Generic;
using System.Linq;
using DorviTro.Algorithms;
using OpenCvSharp;

namespace HR600Algorithm
{
    /// <summary>
    /// Parameters specific to handling components.
    /// </summary>
    public class ComponentParameters : AlgorithmParameters
    {
        /// <summary>
        /// Declares and initializes all parameters specific for handling components.
        /// </summary>
        public ComponentParameters()
        {
            // Every getter reads its entry straight from Parameters, so each name needs a default
            // here. The literal's type must match the getter's cast, because unboxing requires the
            // exact type: 85.0 for a double, 2 for an int, 10.0f for a float.
            Parameters.Add(ParameterNames.SegmentationMethod, "sobel");
            // With these defaults the threshold span is 125 - 85 = 40, which a step of 5 divides
            // into eight equal intervals. MinThreshold is kept below MaxThreshold.
            Parameters.Add(ParameterNames.MinThreshold, 85.0);
            Parameters.Add(ParameterNames.MaxThreshold, 125.0);
            Parameters.Add(ParameterNames.StepThreshold, 5.0);

            Parameters.Add(ParameterNames.DistanceFilterWidth, 0.95);
            Parameters.Add(ParameterNames.DistanceBinFactor, 3.0);
            // A plain int literal is required here. The getter unboxes with (int), so writing 2.0
            // would make it throw.
            Parameters.Add(ParameterNames.DistanceMinDistanceOfMaxima, 2);

            // The low factor defaults well below the high one, 0.15 against 0.7.
            Parameters.Add(ParameterNames.AreaFactorLow, 0.15);
            Parameters.Add(ParameterNames.AreaFactorHigh, 0.7);
            Parameters.Add(ParameterNames.AreaBinFactor, 3.0);
            Parameters.Add(ParameterNames.AreaMinDistanceOfMaxima, 2);

            Parameters.Add(ParameterNames.DrawConvexHulls, false);
            Parameters.Add(ParameterNames.MinCircularity, 0.65);

            Parameters.Add(ParameterNames.OverlayErosion, 0);
            // The f suffix matters. The getter unboxes with (float), and a boxed double cannot be
            // unboxed as float, so writing 10.0 here would make SubRegionGrowValue throw on read.
            Parameters.Add(ParameterNames.SubRegionGrowValue, 10.0f);

            Parameters.Add(ParameterNames.UsePadRowAnalysis, false);
            Parameters.Add(ParameterNames.UseAlternativeSegmentation, false);

            // All four weights default to 1.0, so by default no condition counts more than another
            // in the total reliability score.
            Parameters.Add(ParameterNames.SymmetryWeight, 1.0);
            Parameters.Add(ParameterNames.EndPositionsWeight, 1.0);
            Parameters.Add(ParameterNames.NumbersWeight, 1.0);
            Parameters.Add(ParameterNames.CorrelationWeight, 1.0);

            // This must be spelled exactly as in GetMatchTemplateMethod(string); any other text
            // ends up as CCoeff there anyway.
            Parameters.Add(ParameterNames.CorrelationMethod, "CCoeff");
            // Both counts default to 5, so by default as many matches are rechecked as locations
            // are recorded per image.
            Parameters.Add(ParameterNames.NumberOfBestLocationsPerImage, 5);
            Parameters.Add(ParameterNames.NumberOfBestMatchesToRecheck, 5);
            Parameters.Add(ParameterNames.UseValidation, false);

            Parameters.Add(ParameterNames.FastMode, true);

            //FindBestContrastParameters
            Parameters.Add(ParameterNames.FindBestComponentContrastOverride, false);
            Parameters.Add(ParameterNames.FindBestComponentContrastActivated, true);
            // Component and board searches share the same default light range, 1 to 10, and both
            // are activated but not overridden.
            Parameters.Add(ParameterNames.FindBestComponentContrastStartLightValue, 1);
            Parameters.Add(ParameterNames.FindBestComponentContrastEndLightValue, 10);
            Parameters.Add(ParameterNames.FindBestBoardContrastOverride, false);
            Parameters.Add(ParameterNames.FindBestBoardContrastActivated, true);
            Parameters.Add(ParameterNames.FindBestBoardContrastStartLightValue, 1);
            Parameters.Add(ParameterNames.FindBestBoardContrastEndLightValue, 10);

            //detection of pin field by shape


            Parameters.Add(ParameterNames.UseDetectPinsByShape, false);
            // Both maximum radii default to 11 and are used only by the detection of pins by
            // shape, which is off by default.
            Parameters.Add(ParameterNames.IsMatrixForm, true);
            Parameters.Add(ParameterNames.MaxRadiusComponent, 11);
            Parameters.Add(ParameterNames.MaxRadiusTarget, 11);
        }

        /// <summary>
        /// Returns a list of all possible segmentation methods.
        /// </summary>
        /// <returns>List of all possible segmntation methods</returns>
        public List<string> GetPossibleSegmentationMethods()
        {
            // A new list is built on every call, so a caller may change the returned list without
            // affecting later calls or other callers.
            return new List<string>{
                "threshold", "sobel", "adaptive"
            };
        }

        /// <summary>
        /// Returns a list of all possible correlation methods.
        /// </summary>
        /// <returns>List of all possible correlation methods</returns>
        public List<string> GetPossibleCorrelationMethods()
        {
            // SqDiff and SqDiffNormed are absent from this list, although
            // GetMatchTemplateMethod(string) maps them. A method chosen from this list never
            // selects a minimum-based score.
            return new List<string>{
                "CCoeff", "CCorr", "CCoeffNormed", "CCorrNormed"
            };
        }


        /// <summary>
        /// Returns the templatematching method which fits to the value of AnalyzeParameters.CorrelationMethod.
        /// </summary>
        /// <returns>Match template method which fits to AnalyzeParameters.CorrelationMethod</returns>
        public MatchTemplateMethod GetMatchTemplateMethod()
        {
            // This throws if CorrelationMethod has been set to null, since the overload calls
            // CompareTo on the value.
            return GetMatchTemplateMethod(CorrelationMethod);
        }


        /// <summary>
        /// Returns the templatematching method which fits to the value of s.
        /// </summary>
        /// <param name="s">Value of s</param>
        /// <returns>Match template method which fits to s</returns>
        public MatchTemplateMethod GetMatchTemplateMethod(string s)
        {
            // CompareTo compares case-sensitively under the current culture. A null s throws
            // NullReferenceException, because the method is called on s itself.
            if (s.CompareTo("CCoeff") == 0)
            {
                return MatchTemplateMethod.CCoeff;
            }
            else if (s.CompareTo("CCoeffNormed") == 0)
            {
                return MatchTemplateMethod.CCoeffNormed;
            }
            else if (s.CompareTo("CCorr") == 0)
            {
                return MatchTemplateMethod.CCorr;
            }
            else if (s.CompareTo("CCorrNormed") == 0)
            {
                return MatchTemplateMethod.CCorrNormed;
            }
            else if (s.CompareTo("SqDiff") == 0)
            {
                // In OpenCV, SqDiff and SqDiffNormed mark the best match with the lowest score.
                // The other four methods mark it with the highest, so a caller picking a peak must
                // tell these apart.
                return MatchTemplateMethod.SqDiff;
            }
            else if (s.CompareTo("SqDiffNormed") == 0)
            {
                return MatchTemplateMethod.SqDiffNormed;
            }
            else
            {
                // Any unrecognized name falls back to CCoeff without an error. This includes a
                // misspelling or a different letter case, so a bad setting passes silently.
                return MatchTemplateMethod.CCoeff;
            }
        }


        /// <summary>
        /// Whether the pin field is detected by its shape.
        /// </summary>
        public bool UseDetectPinsByShape
        {
            get
            {
                return (bool)Parameters[ParameterNames.UseDetectPinsByShape];
            }
            set
            {
                UpdateParameter(ParameterNames.UseDetectPinsByShape, value);
            }
        }

        /// <summary>
        /// Whether the pin field is arranged in matrix form.
        /// </summary>
        public bool IsMatrixForm
        {
            get
            {
                return (bool)Parameters[ParameterNames.IsMatrixForm];
            }
            set
            {
                UpdateParameter(ParameterNames.IsMatrixForm, value);
            }
        }

        /// <summary>
        /// Maximum radius used for the component in the detection of the pin field by shape.
        /// </summary>
        public int MaxRadiusComponent
        {
            get
            {
                // This is an int cast, so a value stored here must be a boxed int; the
                // constructor's default of 11 is one.
                return (int)Parameters[ParameterNames.MaxRadiusComponent];
            }
            set
            {
                UpdateParameter(ParameterNames.MaxRadiusComponent, value);
            }
        }

        /// <summary>
        /// Maximum radius used for the target in the detection of the pin field by shape.
        /// </summary>
        public int MaxRadiusTarget
        {
            get
            {
                return (int)Parameters[ParameterNames.MaxRadiusTarget];
            }
            set
            {
                UpdateParameter(ParameterNames.MaxRadiusTarget, value);
            }
        }

        /// <summary>
        /// Segmentation method being used.
        /// </summary>
        public string SegmentationMethod
        {
            get
            {
                return (string)Parameters[ParameterNames.SegmentationMethod];
            }
            set
            {
                UpdateParameter(ParameterNames.SegmentationMethod, value);
            }
        }

        /// <summary>
        /// Minimal threshold in segmentation.
        /// </summary>
        public double MinThreshold
        {
            get
            {
                return (double)Parameters[ParameterNames.MinThreshold];
            }
            set
            {
                UpdateParameter(ParameterNames.MinThreshold, value);
            }
        }

        /// <summary>
        /// Maximal threshold in segmentation.
        /// </summary>
        public double MaxThreshold
        {
            get
            {
                return (double)Parameters[ParameterNames.MaxThreshold];
            }
            set
            {
                UpdateParameter(ParameterNames.MaxThreshold, value);
            }
        }

        /// <summary>
        /// Step size for iterating through the different segmentations.
        /// </summary>
        public double StepThreshold
        {
            get
            {
                return (double)Parameters[ParameterNames.StepThreshold];
            }
            set
            {
                UpdateParameter(ParameterNames.StepThreshold, value);
            }
        }

        /// <summary>
        /// Width of filter for recognizing the component width in distance analysis.
        /// </summary>
        public double DistanceFilterWidth
        {
            get
            {
                return (double)Parameters[ParameterNames.DistanceFilterWidth];
            }
            set
            {
                UpdateParameter(ParameterNames.DistanceFilterWidth, value);
            }
        }

        /// <summary>
        /// Bin factor for the histogram in distance analysis.
        /// </summary>
        public double DistanceBinFactor
        {
            get
            {
                return (double)Parameters[ParameterNames.DistanceBinFactor];
            }
            set
            {
                UpdateParameter(ParameterNames.DistanceBinFactor, value);
            }
        }

        /// <summary>
        /// Minimum distance of peaks for the histogram in distance analysis.
        /// </summary>
        public int DistanceMinDistanceOfMaxima
        {
            get
            {
                return (int)Parameters[ParameterNames.DistanceMinDistanceOfMaxima];
            }
            set
            {
                UpdateParameter(ParameterNames.DistanceMinDistanceOfMaxima, value);
            }
        }


        /// <summary>
        /// Low improvement factor for the thresholds of the image sector.
        /// </summary>
        public double AreaFactorLow
        {
            get
            {
                return (double)Parameters[ParameterNames.AreaFactorLow];
            }
            set
            {
                UpdateParameter(ParameterNames.AreaFactorLow, value);
            }
        }

        /// <summary>
        /// High improvement factor for the thresholds in deciding whether an image sector is bad or not.
        /// </summary>
        public double AreaFactorHigh
        {
            get
            {
                return (double)Parameters[ParameterNames.AreaFactorHigh];
            }
            set
            {
                UpdateParameter(ParameterNames.AreaFactorHigh, value);
            }
        }

        /// <summary>
        /// Bin factor for the histogram in image sector analysis.
        /// </summary>
        public double AreaBinFactor
        {
            get
            {
                return (double)Parameters[ParameterNames.AreaBinFactor];
            }
            set
            {
                UpdateParameter(ParameterNames.AreaBinFactor, value);
            }
        }
        
        /// <summary>
        /// Minimum distance of peaks for the histogram in image sector analysis.
        /// </summary>
        public int AreaMinDistanceOfMaxima
        {
            get
            {
                return (int)Parameters[ParameterNames.AreaMinDistanceOfMaxima];
            }
            set
            {
                UpdateParameter(ParameterNames.AreaMinDistanceOfMaxima, value);
            }
        }

        /// <summary>
        /// Whether to draw convex hulls of components instead of the components themselves.
        /// </summary>
        public bool DrawConvexHulls
        {
            get
            {
                return (bool)Parameters[ParameterNames.DrawConvexHulls];
            }
            set
            {
                UpdateParameter(ParameterNames.DrawConvexHulls, value);
            }
        }

        /// <summary>
        /// Minimum value for the circularity filter applied to the components.
        /// </summary>
        public double MinCircularity
        {
            get
            {
                return (double)Parameters[ParameterNames.MinCircularity];
            }
            set
            {
                UpdateParameter(ParameterNames.MinCircularity, value);
            }
        }

        /// <summary>
        /// Erosion values for the different layers/segmentations in the overlay part.
        /// </summary>
        public int OverlayErosion
        {
            get
            {
                return (int)Parameters[ParameterNames.OverlayErosion];
            }
            set
            {
                UpdateParameter(ParameterNames.OverlayErosion, value);
            }
        }

        /// <summary>
        /// Maximum value of the pixels that is going to be added to the total value while region growing.
        /// </summary>
        public float SubRegionGrowValue
        {
            get
            {
                // This must stay a float cast to match the 10.0f default added in the constructor.
                return (float)Parameters[ParameterNames.SubRegionGrowValue];
            }
            set
            {
                UpdateParameter(ParameterNames.SubRegionGrowValue, value);
            }
        }

        /// <summary>
        /// Two more conditions for filtering pad rows, if there are no pins detectd or not enough.
        /// </summary>
        public bool UsePadRowAnalysis
        {
            get
            {
                return (bool)Parameters[ParameterNames.UsePadRowAnalysis];
            }
            set
            {
                UpdateParameter(ParameterNames.UsePadRowAnalysis, value);
            }
        }

        /// <summary>
        /// Whether alternative segmentation should be used, which tries to preserve holes in components during segmentation.
        /// </summary>
        public bool UseAlternativeSegmentation
        {
            get
            {
                return (bool)Parameters[ParameterNames.UseAlternativeSegmentation];
            }
            set
            {
                UpdateParameter(ParameterNames.UseAlternativeSegmentation, value);
            }
        }

        /// <summary>
        /// Weight for the symmetry condition in the total reliability score.
        /// </summary>
        public double SymmetryWeight
        {
            get
            {
                return (double)Parameters[ParameterNames.SymmetryWeight];
            }
            set
            {
                UpdateParameter(ParameterNames.SymmetryWeight, value);
            }
        }

        /// <summary>
        /// Weight for the end positions condition in the total reliability score.
        /// </summary>
        public double EndPositionsWeight
        {
            get
            {
                return (double)Parameters[ParameterNames.EndPositionsWeight];
            }
            set
            {
                UpdateParameter(ParameterNames.EndPositionsWeight, value);
            }
        }

        /// <summary>
        /// Weight for the multilayer condition in the total reliability score.
        /// </summary>
        public double NumbersWeight
        {
            get
            {
                return (double)Parameters[ParameterNames.NumbersWeight];
            }
            set
            {
                UpdateParameter(ParameterNames.NumbersWeight, value);
            }
        }

        /// <summary>
        /// Wight for the correlation condition in the total reliability score.
        /// </summary>
        public double CorrelationWeight
        {
            get
            {
                return (double)Parameters[ParameterNames.CorrelationWeight];
            }
            set
            {
                UpdateParameter(ParameterNames.CorrelationWeight, value);
            }
        }

        /// <summary>
        /// Number of best locations that will be recorded for each image while analyzing the font "board".
        /// </summary>
        public int NumberOfBestLocationsPerImage
        {
            get
            {
                return (int)Parameters[ParameterNames.NumberOfBestLocationsPerImage];
            }
            set
            {
                UpdateParameter(ParameterNames.NumberOfBestLocationsPerImage, value);
            }
        }

        /// <summary>
        /// Before putting together results from the image sectors, the algorithm redos template matching for more accurate results. This is the maximum number of matches to be rechecked.
        /// </summary>
        public int NumberOfBestMatchesToRecheck
        {
            get
            {
                return (int)Parameters[ParameterNames.NumberOfBestMatchesToRecheck];
            }
            set
            {
                UpdateParameter(ParameterNames.NumberOfBestMatchesToRecheck, value);
            }
        }

        /// <summary>
        /// Correlation method that's being used for CV_TemplateMatching.
        /// </summary>
        public string CorrelationMethod
        {
            get
            {
                // Any string can be stored. Only the names handled by
                // GetMatchTemplateMethod(string) pick a method other than the CCoeff fallback.
                return (string)Parameters[ParameterNames.CorrelationMethod];
            }
            set
            {
                UpdateParameter(ParameterNames.CorrelationMethod, value);
            }
        }

        /// <summary>
        /// Whether to use a validation symmetry for recheking the solution.
        /// </summary>
        public bool UseValidation
        {
            get
            {
                return (bool)Parameters[ParameterNames.UseValidation];
            }
            set
            {
                UpdateParameter(ParameterNames.UseValidation, value);
            }
        }

        /// <summary>
        /// Faster image anylzing algorithm.
        /// </summary>
        public bool FastMode
        {
            get
            {
                return (bool)Parameters[ParameterNames.FastMode];
            }
            set
            {
                UpdateParameter(ParameterNames.FastMode, value);
            }
        }

        #region Find best contrast parameters

        /// <summary>
        /// Whether to use findBest function in the FindContrast function.
        /// </summary>
        public bool FindBestComponentContrastOverride
        {
            get
            {
                return (bool)Parameters[ParameterNames.FindBestComponentContrastOverride];
            }
            set
            {
                UpdateParameter(ParameterNames.FindBestComponentContrastOverride, value);
            }
        }

        /// <summary>
        /// Whether to use findBest function in the FindContrast function.
        /// </summary>
        public bool FindBestComponentContrastActivated
        {
            get
            {
                return (bool)Parameters[ParameterNames.FindBestComponentContrastActivated];
            }
            set
            {
                UpdateParameter(ParameterNames.FindBestComponentContrastActivated, value);
            }
        }

        /// <summary>
        /// The minimum start light value used in the FindContrast function.
        /// </summary>
        public int FindBestComponentContrastStartLightValue
        {
            get
            {
                return (int)Parameters[ParameterNames.FindBestComponentContrastStartLightValue];
            }
            set
            {
                UpdateParameter(ParameterNames.FindBestComponentContrastStartLightValue, value);
            }
        }

        /// <summary>
        /// The maximum start light value used in the FindContrast function.
        /// </summary>
        public int FindBestComponentContrastEndLightValue
        {
            get
            {
                return (int)Parameters[ParameterNames.FindBestComponentContrastEndLightValue];
            }
            set
            {
                UpdateParameter(ParameterNames.FindBestComponentContrastEndLightValue, value);
            }
        }

        /// <summary>
        /// Whether to use FindContrast function for finding the font contrast.
        /// </summary>
        public bool FindBestBoardContrastOverride
        {
            get
            {
                return (bool)Parameters[ParameterNames.FindBestBoardContrastOverride];
            }
            set
            {
                UpdateParameter(ParameterNames.FindBestBoardContrastOverride, value);
            }
        }

        
        /// <summary>
        /// Whether to use FindContrast function for finding the font contrast.
        /// </summary>
        public bool FindBestBoardContrastActivated
        {
            get
            {
                return (bool)Parameters[ParameterNames.FindBestBoardContrastActivated];
            }
            set
            {
                UpdateParameter(ParameterNames.FindBestBoardContrastActivated, value);
            }
        }

        /// <summary>
        /// The minimum start light value used in the FindContrast function.
        /// </summary>
        public int FindBestBoardContrastStartLightValue
        {
            get
            {
                return (int)Parameters[ParameterNames.FindBestBoardContrastStartLightValue];
            }
            set
            {
                UpdateParameter(ParameterNames.FindBestBoardContrastStartLightValue, value);
            }
        }

        /// <summary>
        /// The maximum start light value used in the FindContrast function.
        /// </summary>
        public int FindBestBoardContrastEndLightValue
        {
            get
            {
                return (int)Parameters[ParameterNames.FindBestBoardContrastEndLightValue];
            }
            set
            {
                UpdateParameter(ParameterNames.FindBestBoardContrastEndLightValue, value);
            }
        }

        #endregion

        /// <summary>
        /// Names of all parameters that can be accessed, that are specific for component handling.
        /// </summary>
        public struct ParameterNames
        {
            #region names of parameters
            /// <summary>
            /// These are compile-time constants, so their text is copied into every assembly that
            /// uses them. Changing a value leaves those assemblies on the old key until they are
            /// rebuilt. The key stored in Parameters is the text, not the field name.
            /// </summary>
            public const string SegmentationMethod = "SegmentationMethod";
            public const string MinThreshold = "MinThreshold";
            public const string MaxThreshold = "MaxThreshold";
            public const string StepThreshold = "StepThreshold";
            public const string DistanceFilterWidth = "DistanceFilterWidth";
            public const string DistanceBinFactor = "DistanceBinFactor";
            public const string DistanceMinDistanceOfMaxima = "DistanceMinDistanceOfMaxima";
            public const string AreaFactorLow = "AreaFactorLow";
            public const string AreaFactorHigh = "AreaFactorHigh";
            public const string AreaBinFactor = "AreaBinFactor";
            public const string AreaMinDistanceOfMaxima = "AreaMinDistanceOfMaxima";
            public const string DrawConvexHulls = "DrawConvexHulls";
            public const string MinCircularity = "MinCircularity";
            public const string OverlayErosion = "OverlayErosion";
            public const string SubRegionGrowValue = "SubRegionGrowValue";
            public const string UsePadRowAnalysis = "UsePadRowAnalysis";
            public const string UseAlternativeSegmentation = "UseAlternativeSegmentation";
            public const string SymmetryWeight = "SymmetryWeight";
            public const string EndPositionsWeight = "EndPositionsWeight";
            public const string NumbersWeight = "NumbersWeight";
            public const string CorrelationWeight = "CorrelationWeight";
            public const string CorrelationMethod = "CorrelationMethod";
            public const string NumberOfBestLocationsPerImage = "NumberOfBestLocationsPerImage";
            public const string NumberOfBestMatchesToRecheck = "NumberOfBestMatchesToRecheck";
            public const string UseValidation = "UseValidation";
            public const string FastMode = "FastMode";
            public const string FindBestComponentContrastOverride = "FindBestComponentContrastOverride";
            public const string FindBestComponentContrastActivated = "FindBestComponentContrastActivated";
            public const string FindBestComponentContrastStartLightValue = "FindBestComponentContrastStartLightValue";
            public const string FindBestComponentContrastEndLightValue = "FindBestComponentContrastEndLightValue";
            public const string FindBestBoardContrastOverride = "FindBestBoardContrastOverride";
            public const string FindBestBoardContrastActivated = "FindBestBoardContrastActivated";
            public const string FindBestBoardContrastStartLightValue = "FindBestBoardContrastStartLightValue";
            public const string FindBestBoardContrastEndLightValue = "FindBestBoardContrastEndLightValue";
            /// <summary>
            /// The stored key is "UseDetectPinByShape", without the s that the constant's name has.
            /// Code that looks this entry up by literal text must use this string, not the property
            /// name.
            /// </summary>
            public const string UseDetectPinsByShape = "UseDetectPinByShape";
            public const string IsMatrixForm = "IsMatrixForm";
            public const string MaxRadiusComponent = "MaxRadiusComponent";
            public const string MaxRadiusTarget = "MaxRadiusTarget";
            #endregion
        }
    }
}
