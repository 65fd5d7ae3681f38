/*
 * Holds the translation, rotation and optional correlation from one matching algorithm run, plus
 * whether that run reported success. The static Create overloads check the algorithm through
 * CheckAlgorithm and then copy its outputs. The SetProperties overloads pass the stored values on
 * to a PositioningLog, to a PadRowAnalysisAlgorithm as input, or to a VirtualOverlayAlgorithm.
 * Rotation is kept either as a float or, for pad-row analysis, as a double, and the getters choose
 * between the two.
 */
using HR600Algorithm;
using DorviTro.Algorithms;
using System;

namespace HR600DemoAppUEye.Processing
{
    public class MatchingResult
    {
        public enum PadRowAnalysisAlgorithmProperties
        {
            MatchTemplate,
            PadRowAnalysis,
        }

        /// <summary>
        /// Rotation has two stores: _rotation for float sources and _rotationAsDouble for the
        /// PadRowAnalysisAlgorithm overload. A non-null _rotationAsDouble takes precedence in both
        /// getters.
        /// </summary>
        private float _rotation;
        private double? _rotationAsDouble = null;

        private MatchingResult()
        {
        }

        /// <summary>
        /// A result built here keeps AlgorithmStateOk false and Correlation null, so a
        /// MatchTemplate log entry records a correlation of 0.0.
        /// </summary>
        public MatchingResult(float x, float y, float rotation)
        {
            TranslationX = x;
            TranslationY = y;
            Rotation = rotation;
        }

        public bool AlgorithmStateOk { get; private set; }
        public float TranslationX { get; private set; }
        public float TranslationY { get; private set; }

        public float Rotation
        {
            // Converts the double store to float when it is present, so callers of Rotation always
            // get a float, even for pad-row results.
            get { return _rotationAsDouble != null ? (float)_rotationAsDouble.Value : _rotation; }
            private set
            {
                // Clearing the double store keeps a newly set float from being hidden by an older
                // double value.
                _rotationAsDouble = null;
                _rotation = value;
            }
        }

        private double RotationAsDouble
        {
            // Lets VirtualOverlayAlgorithm receive the double rotation without passing it through
            // float.
            get { return _rotationAsDouble ?? _rotation; }
        }

        public double? Correlation { get; private set; }

        public static MatchingResult Create(MatchWithForeknowledgeAlgorithm algorithm)
        {
            MatchingResult result = CheckAlgorithm(algorithm);
            result.TranslationX = algorithm.OutputTranslationX;
            result.TranslationY = algorithm.OutputTranslationY;
            result.Rotation = algorithm.OutputRotation;
            return result;
        }

        public static MatchingResult Create(MatchWithForeknowledgeSubAlgorithm algorithm)
        {
            MatchingResult result = CheckAlgorithm(algorithm);
            result.TranslationX = algorithm.OutputTranslationX;
            result.TranslationY = algorithm.OutputTranslationY;
            result.Rotation = algorithm.OutputRotation;
            return result;
        }

        /// <summary>
        /// Only this overload sets Correlation; the other overloads leave it null.
        /// </summary>
        public static MatchingResult Create(MatchTemplateExtendedAlgorithm2 algorithm)
        {
            MatchingResult result = CheckAlgorithm(algorithm);
            result.TranslationX = algorithm.OutputTranslationX;
            result.TranslationY = algorithm.OutputTranslationY;
            result.Rotation = algorithm.OutputRotation;
            result.Correlation = algorithm.OutputCorrelation;
            return result;
        }

        public static MatchingResult Create(PadRowAnalysisAlgorithm algorithm)
        {
            MatchingResult result = CheckAlgorithm(algorithm);
            result.TranslationX = algorithm.OutputTranslationX;
            result.TranslationY = algorithm.OutputTranslationY;
            // Writes the field directly instead of going through the Rotation setter, so the value
            // skips the float store and RotationAsDouble returns it as given.
            result._rotationAsDouble = algorithm.OutputRotation;
            return result;
        }

        /// <summary>
        /// Fills either the match-template columns or the pad-row columns of the log; only the
        /// match-template branch records a correlation. A value outside the two enum members, such
        /// as one cast from an int, throws ArgumentException.
        /// </summary>
        public void SetProperties(PositioningLog positionLog, PadRowAnalysisAlgorithmProperties properties)
        {
            switch (properties)
            {
                case PadRowAnalysisAlgorithmProperties.MatchTemplate:
                    positionLog.MatchTemplateX = TranslationX;
                    positionLog.MatchTemplateY = TranslationY;
                    positionLog.MatchTemplateRotation = Rotation;
                    positionLog.MatchTemplateCorrelation = GetCorrelationOrDefault();
                    break;
                case PadRowAnalysisAlgorithmProperties.PadRowAnalysis:
                    positionLog.PadRowAnalysisX = TranslationX;
                    positionLog.PadRowAnalysisY = TranslationY;
                    positionLog.PadRowAnalysisRotation = Rotation;
                    break;
                default:
                    throw new ArgumentException("MatchingResults::SetProperties, unknown properties", "properties");
            }
        }

        /// <summary>
        /// Passes this result in as the starting pose of a pad-row analysis, using the float
        /// Rotation.
        /// </summary>
        public void SetProperties(PadRowAnalysisAlgorithm algorithm)
        {
            algorithm.InputTranslationX = TranslationX;
            algorithm.InputTranslationY = TranslationY;
            algorithm.InputRotation = Rotation;
        }

        public void SetProperties(VirtualOverlayAlgorithm algorithm)
        {
            algorithm.TranslationX = TranslationX;
            algorithm.TranslationY = TranslationY;
            algorithm.RotationAngle = RotationAsDouble;
        }

        /// <summary>
        /// When there is no correlation value, success is logged as 1.0 and failure as 0.0; a
        /// stored correlation is used as it is, whatever the success flag says.
        /// </summary>
        private double GetCorrelationOrDefault()
        {
            if (Correlation == null)
            {
                return AlgorithmStateOk ? 1.0 : 0.0;
            }
            return Correlation.Value;
        }

        /// <summary>
        /// Builds a bare result that holds only the success flag, which is true only when the
        /// algorithm's Result equals AlgorithmResults.Success; a null algorithm throws before any
        /// output is read.
        /// </summary>
        private static MatchingResult CheckAlgorithm(Algorithm algorithm)
        {
            if (algorithm == null)
            {
                throw new ArgumentNullException("algorithm", "MatchingResult error: Algorithm is null");
            }
            var result = new MatchingResult
            {
                AlgorithmStateOk = (algorithm.Result == AlgorithmResults.Success),
            };
            return result;
        }
    }
}
