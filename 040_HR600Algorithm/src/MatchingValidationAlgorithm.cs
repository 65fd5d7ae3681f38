/*
 * Scores how well four pins match four pads and writes a single value to OutputResult. Inputs and
 * the output are named data items held by the base class: OnInitInstance registers them, and the
 * typed properties read and write them, so it must run before any property is used. OnExecute
 * first requires each of the eight arrays to hold exactly four elements. It then builds up to four
 * scores: symmetry between opposite pads, closeness of pin ends to pad ends scaled by the mean pin
 * distance, agreement of pin and pad numbers, and the supplied correlation. Each score is scaled
 * by its weight from the nested parameter set, and the weighted terms are divided by the total
 * weight.
 */
namespace HR600Algorithm
{
    using System;
    using DorviTro.Algorithms;
    using OpenCvSharp;
    using System.Collections.Generic;

    public class MatchingValidationAlgorithm : Algorithm
    {
        /// <summary>
        /// Created once with default values; OnInitInstance also hands this same object to the base
        /// class field, so changes made through Parameters are seen there too.
        /// </summary>
        private MatchingValidationAlgorithmParameters parameters = new MatchingValidationAlgorithmParameters();
        public MatchingValidationAlgorithmParameters Parameters { get { return this.parameters; } }

        /// <summary>
        /// Each pin and pad array is indexed by slot 0 to 3. CompareEndPositions and
        /// ComparePadWithPinNumbers pair a pin and a pad at the same index, while Symmetry pairs
        /// pad slot i with slot (i + 2) % 4.
        /// </summary>
        public CvPoint2D32f[] InputPinStartPositions
        {
            get { return (CvPoint2D32f[])Data.Inputs[DataNames.InputPinStartPositions].Item; }
            set { Data.Inputs[DataNames.InputPinStartPositions].Item = value; }
        }

        public CvPoint2D32f[] InputPinEndPositions
        {
            get { return (CvPoint2D32f[])Data.Inputs[DataNames.InputPinEndPositions].Item; }
            set { Data.Inputs[DataNames.InputPinEndPositions].Item = value; }
        }

        public Int32[] InputPinNumbers
        {
            get { return (Int32[])Data.Inputs[DataNames.InputPinNumbers].Item; }
            set { Data.Inputs[DataNames.InputPinNumbers].Item = value; }
        }

        /// <summary>
        /// Only entries greater than zero count toward the mean pin distance that scales the
        /// end-position score.
        /// </summary>
        public double[] InputPinDistances
        {
            get { return (double[])Data.Inputs[DataNames.InputPinDistances].Item; }
            set { Data.Inputs[DataNames.InputPinDistances].Item = value; }
        }

        public CvPoint2D32f[] InputPadStartPositions
        {
            get { return (CvPoint2D32f[])Data.Inputs[DataNames.InputPadStartPositions].Item; }
            set { Data.Inputs[DataNames.InputPadStartPositions].Item = value; }
        }

        public CvPoint2D32f[] InputPadEndPositions
        {
            get { return (CvPoint2D32f[])Data.Inputs[DataNames.InputPadEndPositions].Item; }
            set { Data.Inputs[DataNames.InputPadEndPositions].Item = value; }
        }

        public Int32[] InputPadNumbers
        {
            get { return (Int32[])Data.Inputs[DataNames.InputPadNumbers].Item; }
            set { Data.Inputs[DataNames.InputPadNumbers].Item = value; }
        }

        public double[] InputPadDistances
        {
            get { return (double[])Data.Inputs[DataNames.InputPadDistances].Item; }
            set { Data.Inputs[DataNames.InputPadDistances].Item = value; }
        }

        /// <summary>
        /// Used as given: unlike the other three scores, it is neither checked for NaN or infinity
        /// nor floored before weighting.
        /// </summary>
        public double InputCorrelation
        {
            get { return (double)Data.Inputs[DataNames.InputCorrelation].Item; }
            set { Data.Inputs[DataNames.InputCorrelation].Item = value; }
        }

        /// <summary>
        /// The setter is private; OnExecute writes 0.0 first, so a run that stops at the array
        /// check leaves 0 here.
        /// </summary>
        public double OutputResult
        {
            get { return (double)Data.Outputs[DataNames.OutputResult].Item; }
            private set { Data.Outputs[DataNames.OutputResult].Item = value; }
        }

        /// <summary>
        /// Registers every named slot with its element type. The typed properties above index these
        /// slots with the same DataNames keys.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputPinStartPositions, new DataItem(typeof(CvPoint2D32f[])));
            Inputs.Add(DataNames.InputPinEndPositions, new DataItem(typeof(CvPoint2D32f[])));
            Inputs.Add(DataNames.InputPinNumbers, new DataItem(typeof(Int32[])));
            Inputs.Add(DataNames.InputPinDistances, new DataItem(typeof(double[])));
            Inputs.Add(DataNames.InputPadStartPositions, new DataItem(typeof(CvPoint2D32f[])));
            Inputs.Add(DataNames.InputPadEndPositions, new DataItem(typeof(CvPoint2D32f[])));
            Inputs.Add(DataNames.InputPadNumbers, new DataItem(typeof(Int32[])));
            Inputs.Add(DataNames.InputPadDistances, new DataItem(typeof(double[])));
            Inputs.Add(DataNames.InputCorrelation, new DataItem(typeof(double)));
            Outputs.Add(DataNames.OutputResult, new DataItem(typeof(double)));
            this.algorithmParameters = this.parameters;
        }

        protected override void OnExecute()
        {
            OutputResult = 0.0;

            // Any array whose length differs from four ends the run, with the result still 0.
            if (!CheckAllArrays())
            {
                return;
            }

            List<double> terms = new List<double>();

            // let's start with the symmetry term

            double symmetryResult;
            // A score is computed only when its weight is nonzero. A skipped score also adds
            // nothing to the divider below, because its weight is zero.
            if (parameters.SymmetryWeight != 0)
            {
                symmetryResult = Symmetry();
                // NaN arises here when MaxSymmetryDeviation is 0 and every deviation is 0 (0/0),
                // and it is turned into a zero score.
                if (double.IsNaN(symmetryResult) || double.IsInfinity(symmetryResult))
                {
                    symmetryResult = 0.0;
                }

                terms.Add(symmetryResult * parameters.SymmetryWeight);            
            }

            double endResult;
            if (parameters.EndPositionsWeight != 0)
            {
                endResult = CompareEndPositions();
                if (double.IsNaN(endResult) || double.IsInfinity(endResult))
                {
                    endResult = 0.0;
                }

                terms.Add(endResult * parameters.EndPositionsWeight);
            }
            
            double numberResult;
            if (parameters.NumbersWeight != 0)
            {
                numberResult = ComparePadWithPinNumbers();
                // NaN reaches here when MaxNumberDeviation is 0 and all numbers match (0/0).
                if (double.IsNaN(numberResult) || double.IsInfinity(numberResult))
                {
                    numberResult = 0.0;
                }
                
                terms.Add(numberResult * parameters.NumbersWeight);
            }

            double correlationResult;
            if (parameters.CorrelationWeight != 0)
            {
                correlationResult = InputCorrelation;
                terms.Add(correlationResult * parameters.CorrelationWeight);
            }

            // Sums all four weights, including zero ones, so it equals the total weight of the
            // terms actually added; it is zero when every weight is zero.
            double divider = parameters.SymmetryWeight + parameters.EndPositionsWeight + parameters.NumbersWeight 
                + parameters.CorrelationWeight;

            // With Mean as an arithmetic average, Mean times Count is the sum of the weighted
            // terms, so the result is a weighted average. Example: all weights 1 and scores 0.8,
            // 0.6, 0.5 and 0.9 give a sum of 2.8, which divided by 4 is 0.7.
            OutputResult = BaseFunctions.Mean(terms.ToArray()) * terms.Count / divider;
        }


        /// <summary>
        /// Check that all input arrays have exactly four elements!
        /// </summary>
        private bool CheckAllArrays()
        {
            // Stops at the first array that fails.
            if (CheckPointArray(InputPinStartPositions) && CheckPointArray(InputPinEndPositions)
                && CheckIntArray(InputPinNumbers) && CheckDoubleArray(InputPinDistances)
                && CheckPointArray(InputPadStartPositions) && CheckPointArray(InputPadEndPositions)
                && CheckIntArray(InputPadNumbers) && CheckDoubleArray(InputPadDistances))
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Reads Length directly, so a null input throws NullReferenceException instead of
        /// returning false.
        /// </summary>
        private bool CheckPointArray(CvPoint2D32f[] p)
        {
            if (p.Length == 4)
            {
                return true;
            }

            return false;
        }

        private bool CheckIntArray(Int32[] i)
        {
            if (i.Length == 4)
            {
                return true;
            }

            return false;
        }

        private bool CheckDoubleArray(double[] d)
        {
            if (d.Length == 4)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns 1 minus the mean of eight deviations divided by MaxSymmetryDeviation, floored at
        /// 0. There are two deviations per pad, each measured against the opposite pad.
        /// </summary>
        private double Symmetry()
        {
            // project every pad start and end position onto the line of the opposite pad,
            // calculate the distances between the projections and the ends of that pad line,
            // and collect those distances
            double[] deviations = new double[8];
            Int32 j = 0;
            for (Int32 i = 0; i < 4; i++)
            {
                // Pairs 0 with 2, 1 with 3, 2 with 0 and 3 with 1, so each opposite pair is
                // measured in both directions.
                Int32 correspondingPad = (i + 2) % 4;

                CvPoint2D32f projectedStart = BaseFunctions.ProjectPointOntoLine(InputPadStartPositions[i],
                    InputPadStartPositions[correspondingPad], InputPadEndPositions[correspondingPad]);
                
                CvPoint2D32f projectedEnd = BaseFunctions.ProjectPointOntoLine(InputPadEndPositions[i],
                    InputPadStartPositions[correspondingPad], InputPadEndPositions[correspondingPad]);

                double startDeviation = BaseFunctions.Distance(projectedStart, InputPadStartPositions[correspondingPad]);
                // Both distances use projectedStart. They decide which end of the opposite pad
                // this pad's start lies nearer to, so the two pads may run in either direction.
                double endDeviation = BaseFunctions.Distance(projectedStart, InputPadEndPositions[correspondingPad]);

                double lengthDeviation;

                // If the start is nearer the opposite start, the end is measured against the
                // opposite end. Otherwise the pairing is crossed and the end is measured against
                // the opposite start.
                if (startDeviation < endDeviation)
                {
                    deviations[j] = startDeviation;
                    j++;
                    lengthDeviation = BaseFunctions.Distance(projectedEnd, InputPadEndPositions[correspondingPad]);
                }
                else
                {
                    deviations[j] = endDeviation;
                    j++;
                    lengthDeviation = BaseFunctions.Distance(projectedEnd, InputPadStartPositions[correspondingPad]);
                }

                // j advances by two per pad, filling all eight slots of deviations.
                deviations[j] = lengthDeviation;
                j++;
            }

            // now calculate the average deviation, and take the difference to the maximum possible deviation as a measure
            // for the symmetry hence, the more symmetric the pins, the higher resulting value

            double averageDeviation = BaseFunctions.Mean(deviations);

            // Example: a mean deviation of 2.5 with MaxSymmetryDeviation 10 gives 0.75, and a mean
            // of 12 gives -0.2, floored to 0. With MaxSymmetryDeviation 0, a positive mean yields
            // negative infinity, which is also floored to 0.
            Double symmetry = 1 - averageDeviation / parameters.MaxSymmetryDeviation;

            if (symmetry < 0)
            {
                symmetry = 0.0;
            }

            return symmetry;
        }

        /// <summary>
        /// Scores how close pin ends lie to the pad ends at the same index, relative to the mean
        /// positive pin distance. The score runs from 1 for coincident ends down to 0.
        /// </summary>
        private double CompareEndPositions()
        {
            double meanDistance = CalculateMeanPinDistance();

            // With no positive pin distance there is no scale, so the score is 0 rather than a
            // division by zero.
            if (meanDistance == 0)
            {
                return 0;
            }

            // now compare the pad start and end positions with the pin start and end positions
            double[] startDeviations = BaseFunctions.Distance(InputPinStartPositions, InputPadStartPositions);
            double[] endDeviations = BaseFunctions.Distance(InputPinEndPositions, InputPadEndPositions);

            double averageStartDeviation = BaseFunctions.Mean(startDeviations);
            double averageEndDeviation = BaseFunctions.Mean(endDeviations);

            // Example: mean start deviation 4 and mean end deviation 6 give 5; with a mean pin
            // distance of 20 the score is 1 - 5/20 = 0.75. Any deviation above 20 scores 0.
            double averageOverallDeviation = (averageStartDeviation + averageEndDeviation) * 0.5;
            if (averageOverallDeviation > meanDistance)
            {
                return 0;
            }
            
            return 1 - averageOverallDeviation / meanDistance;
        }

        /// <summary>
        /// Averages only strictly positive entries, so zero or negative distances are ignored.
        /// Example: {10, 0, 30, -1} gives 40 / 2 = 20; if every entry is non-positive, the result
        /// is 0.
        /// </summary>
        private double CalculateMeanPinDistance()
        {
            double sumOfDistances = 0.0;
            Int32 effectiveDistances = 0;
            for (Int32 i = 0; i < 4; i++)
            {
                if (InputPinDistances[i] > 0)
                {
                    sumOfDistances += InputPinDistances[i];
                    effectiveDistances++;
                }
            }
            
            if (effectiveDistances == 0)
            {
                return 0;
            }

            return sumOfDistances / effectiveDistances;
        }

        /// <summary>
        /// Scores how far the pin numbers differ from the pad numbers at the same index. The score
        /// is floored at 0.
        /// </summary>
        private double ComparePadWithPinNumbers()
        {
            Int32[] differences = BaseFunctions.Subtract(InputPinNumbers, InputPadNumbers);
            BaseFunctions.Abs(ref differences);

            int summedNumberDifference = BaseFunctions.Sum(differences);
            // The int sum is divided by a double, so the division is floating point. Example: pins
            // {1,2,3,4} and pads {2,1,3,4} give differences summing to 2, and with
            // MaxNumberDeviation 4 the score is 1 - 2/4 = 0.5.
            double numberOrdering = 1 - summedNumberDifference / parameters.MaxNumberDeviation;

            if (numberOrdering < 0)
            {
                numberOrdering = 0;
            }
            

            return numberOrdering;
        }

        /// <summary>
        /// Keys shared by the registrations in OnInitInstance and by the typed properties. Changing
        /// a key in only one of those places breaks the lookup.
        /// </summary>
        protected struct DataNames
        {
            public const string InputPinStartPositions = "InputPinStartPositions";
            public const string InputPinEndPositions = "InputPinEndPositions";
            public const string InputPinNumbers = "InputPinNumbers";
            public const string InputPinDistances = "InputPinDistances";
            public const string InputPadStartPositions = "InputPadStartPositions";
            public const string InputPadEndPositions = "InputPadEndPositions";
            public const string InputPadNumbers = "InputPadNumbers";
            public const string InputPadDistances = "InputPadDistances";
            public const string InputCorrelation = "InputCorrelation";
            public const string OutputResult = "OutputResult";
        }

        /// <summary>
        /// Keys into the parameter dictionary, used both by the defaults and by the accessors
        /// below.
        /// </summary>
        public struct ParameterNames
        {
            public const string MaxSymmetryDeviation = "MaxSymmetryDeviation";
            public const string MaxNumberDeviation = "MaxNumberDeviation";
            public const string SymmetryWeight = "SymmetryWeight";
            public const string EndPositionsWeight = "EndPositionsWeight";
            public const string NumbersWeight = "NumbersWeight";
            public const string CorrelationWeight = "CorrelationWeight";

        }

        public class MatchingValidationAlgorithmParameters : AlgorithmParameters
        {
            /// <summary>
            /// The defaults set the deviation limits to 10 and 4 and every weight to 1, so all four
            /// scores count equally.
            /// </summary>
            public MatchingValidationAlgorithmParameters()
            {
                // Defaults are boxed as double so the (double) unboxing casts in the getters
                // succeed. A value boxed as int here would throw InvalidCastException when read.
                this.Parameters.Add(ParameterNames.MaxSymmetryDeviation, (double)10);
                this.Parameters.Add(ParameterNames.MaxNumberDeviation, (double)4);
                this.Parameters.Add(ParameterNames.SymmetryWeight, 1.0);
                this.Parameters.Add(ParameterNames.EndPositionsWeight, 1.0);
                this.Parameters.Add(ParameterNames.NumbersWeight, 1.0);
                this.Parameters.Add(ParameterNames.CorrelationWeight, 1.0);
            }

            /// <summary>
            /// The mean symmetry deviation at which the symmetry score reaches 0.
            /// </summary>
            public double MaxSymmetryDeviation
            {
                get { return (double)Parameters[ParameterNames.MaxSymmetryDeviation]; }
                set { UpdateParameter(ParameterNames.MaxSymmetryDeviation, value); }
            }

            /// <summary>
            /// The summed absolute number difference at which the number score reaches 0.
            /// </summary>
            public double MaxNumberDeviation
            {
                get { return (double) Parameters[ParameterNames.MaxNumberDeviation]; }
                set { UpdateParameter(ParameterNames.MaxNumberDeviation, value); }
            }

            /// <summary>
            /// Setting any weight to 0 makes OnExecute skip that score entirely.
            /// </summary>
            public double SymmetryWeight
            {
                get { return (double)Parameters[ParameterNames.SymmetryWeight]; }
                set { UpdateParameter(ParameterNames.SymmetryWeight, value); }
            }

            public double EndPositionsWeight
            {
                get { return (double)Parameters[ParameterNames.EndPositionsWeight]; }
                set { UpdateParameter(ParameterNames.EndPositionsWeight, value); }
            }

            public double NumbersWeight
            {
                get { return (double)Parameters[ParameterNames.NumbersWeight]; }
                set { UpdateParameter(ParameterNames.NumbersWeight, value); }
            }

            public double CorrelationWeight
            {
                get { return (double)Parameters[ParameterNames.CorrelationWeight]; }
                set { UpdateParameter(ParameterNames.CorrelationWeight, value); }
            }
        }
    }
}
