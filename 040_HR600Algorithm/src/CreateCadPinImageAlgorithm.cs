/*
 * Renders a 1280×1024 three-channel 8-bit image of pin footprints for a chip carrier, drawing each
 * pin as a filled white shape: a circle for BGA and CSP, otherwise an oriented rectangle. Mode 0
 * draws at the positions given in InputPinPositions. Mode 1 does the same for BGA and CSP, but for
 * other carriers it rebuilds the pin rows from per-side start and end points, pin counts and an
 * estimated pitch. Rectangular drawing first assigns each pin to a side of the oriented bounding
 * box of all positions. The box, the per-pin sides and the per-side counts are stored in fields
 * that the drawing methods then read, so assignment must come before drawing.
 */
using DorviTro.Algorithms;
using OpenCvSharp;
using System;
using System.Collections.Generic;

namespace HR600Algorithm
{
    public class CreateCadPinImageAlgorithm : Algorithm
    {
        /// <summary>
        /// Fixed output size in pixels; every mode, including the fallback, creates images of this
        /// size.
        /// </summary>
        private int imageWidth = 1280;
        private int imageHeight = 1024;

        private CreateCadPinImageAlgorithmParameters parameters = new CreateCadPinImageAlgorithmParameters();


        /// <summary>
        /// Set by SetChipCarrier; it selects the pin shape, how the pitch is estimated and whether
        /// sides are assigned.
        /// </summary>
        private StatisticalPinDetectionAlgorithm.ChipCarrierType chipCarrier;
        /// <summary>
        /// This field and the three below are written by AssignEachPinToAComponentSide and read by
        /// the rectangular and SOIC drawing methods, so they describe the last position list that
        /// was assigned.
        /// </summary>
        private CvBox2D boundingBox;
        private CvPoint2D32f[] boundingBoxPoints;
        /// <summary>
        /// One entry per pin position: a side index from 0 to 3, or -1 when no side's check passed
        /// for that pin.
        /// </summary>
        private int[] sideAssignement;
        /// <summary>
        /// Number of pins assigned to each of the four sides; pins left at -1 are not counted.
        /// </summary>
        private int[] sidePinCount;

        public float InputLength1
        {
            get { return (float)this.Data.Inputs[DataNames.InputLength1].Item; }
            set { this.Data.Inputs[DataNames.InputLength1].Item = value; }
        }
        public float InputLength2
        {
            get { return (float)this.Data.Inputs[DataNames.InputLength2].Item; }
            set { this.Data.Inputs[DataNames.InputLength2].Item = value; }
        }
        /// <summary>
        /// Read as one count per side, indexed 0 to 3 in the same order as the start and end
        /// points; for SOIC, EstimatePinDistance writes zeros into it.
        /// </summary>
        public int[] InputNrOfPins
        {
            get { return (int[])this.Data.Inputs[DataNames.InputNrOfPins].Item; }
            set { this.Data.Inputs[DataNames.InputNrOfPins].Item = value; }
        }
        /// <summary>
        /// Start and end point of each of the four pin rows; the rectangular reconstruction places
        /// the first pin of a row exactly at its start point.
        /// </summary>
        public CvPoint2D32f[] InputStartPoints
        {
            get { return (CvPoint2D32f[])this.Data.Inputs[DataNames.InputStartPoints].Item; }
            set { this.Data.Inputs[DataNames.InputStartPoints].Item = value; }
        }
        public CvPoint2D32f[] InputEndPoints
        {
            get { return (CvPoint2D32f[])this.Data.Inputs[DataNames.InputEndPoints].Item; }
            set { this.Data.Inputs[DataNames.InputEndPoints].Item = value; }
        }
        /// <summary>
        /// Measured pin pitch per side; for SOIC a 0.0 entry marks a side pair as having no pins.
        /// </summary>
        public double[] InputDistances
        {
            get { return (double[])this.Data.Inputs[DataNames.InputDistances].Item; }
            set { this.Data.Inputs[DataNames.InputDistances].Item = value; }
        }
        public List<CvPoint2D32f> InputPinPositions
        {
            get { return this.Data.Inputs[DataNames.InputPinPositions].Item as List<CvPoint2D32f>; }
            set { this.Data.Inputs[DataNames.InputPinPositions].Item = value;  }
        }
        public IplImage OutputCadImage
        {
            get { return this.Data.Outputs[DataNames.OutputCadImage].Item as IplImage; }
            private set
            {
                this.Data.Outputs[DataNames.OutputCadImage].Item = value;
            }
        }
        public CreateCadPinImageAlgorithmParameters Parameters { get { return this.parameters; } }

        public class CreateCadPinImageAlgorithmParameters : AlgorithmParameters
        {
            /// <summary>
            /// Defaults: mode 0, pin rectangles four times InputLength1 along one axis and half
            /// InputLength2 along the other, and circle radius 0.9 times InputLength1.
            /// </summary>
            public CreateCadPinImageAlgorithmParameters()
            {
                this.Parameters.Add(ParameterNames.Mode, 0);
                this.Parameters.Add(ParameterNames.Length1Scale, 4.0f);
                this.Parameters.Add(ParameterNames.Length2Scale, 0.5f);
                this.Parameters.Add(ParameterNames.RadiusScale, 0.9f);
            }

            public int Mode
            {
                get { return (int)this.Parameters[ParameterNames.Mode]; }
                set { this.UpdateParameter(ParameterNames.Mode, value); }
            }
            public float Length1Scale
            {
                get { return (float)this.Parameters[ParameterNames.Length1Scale]; }
                set { this.UpdateParameter(ParameterNames.Length1Scale, value); }
            }
            public float Length2Scale
            {
                get { return (float)this.Parameters[ParameterNames.Length2Scale]; }
                set { this.UpdateParameter(ParameterNames.Length2Scale, value); }
            }
            public float RadiusScale
            {
                get { return (float)this.Parameters[ParameterNames.RadiusScale]; }
                set { this.UpdateParameter(ParameterNames.RadiusScale, value); }
            }
        }

        public struct ParameterNames
        {
            public const string Mode = "Mode";

            public const string Length1Scale = "Length1Scale";
            public const string Length2Scale = "Length2Scale";

            public const string RadiusScale = "RadiusScale";
        }

        public struct DataNames
        {
            public const string InputLength1 = "InputLength1";
            public const string InputLength2 = "InputLength2";
            public const string InputNrOfPins = "InputNrOfPins";
            public const string InputStartPoints = "InputStartPoints";
            public const string InputEndPoints = "InputEndPoints";
            public const string InputDistances = "InputDistances";
            public const string InputPinPositions = "InputPinPositions";

            public const string OutputCadImage = "OutputCadImage";
        }

        /// <summary>
        /// Resolves the name through StatisticalPinDetectionAlgorithm; the new carrier takes effect
        /// on the next execution.
        /// </summary>
        public void SetChipCarrier(string name)
        {
            this.chipCarrier = StatisticalPinDetectionAlgorithm.GetComponentTypeByName(name);
        }

        protected override void OnInitInstance()
        {
            this.Inputs.Add(DataNames.InputLength1, new DataItem(typeof(float)));
            this.Inputs.Add(DataNames.InputLength2, new DataItem(typeof(float)));
            this.Inputs.Add(DataNames.InputNrOfPins, new DataItem(typeof(int[])));
            this.Inputs.Add(DataNames.InputStartPoints, new DataItem(typeof(CvPoint2D32f[])));
            this.Inputs.Add(DataNames.InputEndPoints, new DataItem(typeof(CvPoint2D32f[])));
            this.Inputs.Add(DataNames.InputDistances, new DataItem(typeof(double[])));
            this.Inputs.Add(DataNames.InputPinPositions, new DataItem(typeof(List<CvPoint2D32f>)));

            this.Outputs.Add(DataNames.OutputCadImage, new DataItem(typeof(IplImage)));

            // Gives the base class the same instance that the Parameters property returns and the
            // drawing code reads.
            this.algorithmParameters = this.parameters;
        }

        protected override void OnExecute()
        {
            // Mode 0 draws the given positions and mode 1 reconstructs them where needed; any
            // other value yields an image of the standard size with nothing drawn on it.
            switch (this.parameters.Mode)
            {
                case 0:
                    this.OutputCadImage = DrawCadImageWithUnifiedPinShape(this.InputPinPositions);
                    break;
                case 1:
                    this.OutputCadImage = DrawCompleteCadImage();
                    break;
                default:
                    this.OutputCadImage = new IplImage(imageWidth, imageHeight, BitDepth.U8, 3);
                    break;
            }
            
            return;
        }

        private IplImage DrawCompleteCadImage()
        {
            switch (chipCarrier)
            {
                case StatisticalPinDetectionAlgorithm.ChipCarrierType.BGA:
                case StatisticalPinDetectionAlgorithm.ChipCarrierType.CSP:
                    // we already have the correct pin positions
                    return DrawCadImageWithUnifiedPinShape(InputPinPositions);
                // QFP, PLCC, MLF, SOIC and every other non-grid type are rebuilt from side
                // geometry instead of using the detected positions.
                default:
                    return DrawCompleteCadImageRectangular();
            }
        }
        private IplImage DrawCompleteCadImageRectangular()
        {
            IplImage cadImage = new IplImage(imageWidth, imageHeight, BitDepth.U8, 3);

            // Called before the loop because, for SOIC, it zeroes the pin counts of the side pair
            // it discards, and the loop reads those counts afterwards.
            double pinDistance = EstimatePinDistance();

            List<CvPoint2D32f> fullPinPositions = new List<CvPoint2D32f>();

            // iterate over all four sides
            for (int i = 0; i < 4; i++)
            {
                // calculate distance between pins
                CvPoint2D32f sidePoint = this.InputStartPoints[i];
                CvPoint2D32f sideVector = this.InputEndPoints[i] - this.InputStartPoints[i];
                double sideVectorLength = BaseFunctions.VectorLength(sideVector);

                // The step is the side direction rescaled to length pinDistance. For example,
                // start (100,200), end (100,400) and pitch 20 give length 200, scale 0.1 and step
                // (0,20), so five pins land at y = 200, 220, 240, 260 and 280. The end point gives
                // only the direction; the pin count decides how far the row extends.
                float scale = (float)(pinDistance / (sideVectorLength));
                float stepX = (this.InputEndPoints[i].X - this.InputStartPoints[i].X) * scale;
                float stepY = (this.InputEndPoints[i].Y - this.InputStartPoints[i].Y) * scale;

                // iterate over pins
                for (int j = 0; j < this.InputNrOfPins[i]; j++)
                {
                    // sidePoint is a struct, so advancing it after Add leaves the stored position
                    // unchanged.
                    fullPinPositions.Add(sidePoint);
                    sidePoint.X = sidePoint.X + stepX;
                    sidePoint.Y = sidePoint.Y + stepY;
                }
            }

            // Positions are listed side after side, side 0 first; side assignment is then
            // recomputed from the positions rather than taken from the loop index.
            cadImage = DrawCadImageWithUnifiedPinShape(fullPinPositions);
            return cadImage;
        }

        private int[] EstimateNumberOfPinsPerSide()
        {
            int[] nrOfPinsPerSide = new int[4];
            switch (chipCarrier)
            {
                case StatisticalPinDetectionAlgorithm.ChipCarrierType.QFP:
                case StatisticalPinDetectionAlgorithm.ChipCarrierType.PLCC:
                case StatisticalPinDetectionAlgorithm.ChipCarrierType.MLF:
                    nrOfPinsPerSide[0] = Math.Max(this.InputNrOfPins[0], this.InputNrOfPins[2]);
                    nrOfPinsPerSide[1] = Math.Max(this.InputNrOfPins[1], this.InputNrOfPins[3]);
                    break;
                
            }
            return nrOfPinsPerSide;
        }

        private double EstimatePinDistance()
        {

            // For SOIC only one opposite pair of sides keeps its pins. A pair with a zero pitch on
            // either side is discarded; otherwise the pair with the smaller summed pitch is kept.
            // For example, pitches {10, 12, 11, 13} give 21 against 25, so sides 1 and 3 are
            // zeroed and 10.5 is returned.
            if (chipCarrier == StatisticalPinDetectionAlgorithm.ChipCarrierType.SOIC)
            {
                // Sides 0 and 2 are checked first, so when both pairs contain a zero it is sides 0
                // and 2 that are dropped.
                if (this.InputDistances[0] == 0.0 || this.InputDistances[2] == 0.0)
                {
                    this.InputNrOfPins[0] = 0; this.InputNrOfPins[2] = 0;
                    return (this.InputDistances[1] + this.InputDistances[3]) * 0.5;
                }
                else if (this.InputDistances[1] == 0.0 || this.InputDistances[3] == 0.0)
                {
                    this.InputNrOfPins[1] = 0; this.InputNrOfPins[3] = 0;
                    return (this.InputDistances[0] + this.InputDistances[2]) * 0.5;
                }
                else
                {
                    double first = this.InputDistances[0] + this.InputDistances[2];
                    double second = this.InputDistances[1] + this.InputDistances[3];
                    if (first < second)
                    {
                        this.InputNrOfPins[1] = 0; this.InputNrOfPins[3] = 0;
                        return first*0.5;
                    }
                    else
                    {
                        // Equal sums also land here, which keeps sides 1 and 3.
                        this.InputNrOfPins[0] = 0; this.InputNrOfPins[2] = 0;
                        return second * 0.5;
                    }
                }
            }
            else
            {
                // Sums all entries and divides by four; for example, {10, 10, 12, 12} gives 11.
                // The result is the mean only when exactly four distances are supplied.
                double averagedDistance = 0.0;
                foreach (double distance in InputDistances)
                {
                    averagedDistance += distance;
                }

                return averagedDistance * 0.25;
            }
        }

        private IplImage DrawCadImageWithUnifiedPinShape(List<CvPoint2D32f> positions)
        {
            // BGA and CSP need no side assignment; every other type assigns sides first because
            // the rectangle drawers read the fields that step sets.
            switch (chipCarrier)
            {
                case StatisticalPinDetectionAlgorithm.ChipCarrierType.BGA:
                case StatisticalPinDetectionAlgorithm.ChipCarrierType.CSP:
                    return DrawCadImageWithUnifiedCircularPinShape(positions);
                case StatisticalPinDetectionAlgorithm.ChipCarrierType.SOIC:
                    AssignEachPinToAComponentSide(positions);
                    return DrawCadImageWithUnifiedSoicPinShape(positions);
                default:
                    AssignEachPinToAComponentSide(positions);
                    return DrawCadImageWithUnifiedRectangularPinShape(positions);
            }
        }

        private IplImage DrawCadImageWithUnifiedRectangularPinShape(List<CvPoint2D32f> positions)
        {
            IplImage cadImage = new IplImage(imageWidth, imageHeight, BitDepth.U8, 3);

            // For example, InputLength1 10 and InputLength2 6 with the default scales give 40 × 3
            // pixel rectangles.
            CvSize2D32f size = new CvSize2D32f(InputLength1 * parameters.Length1Scale, InputLength2 * parameters.Length2Scale);
            float angle0 = boundingBox.Angle;
            float angle1 = boundingBox.Angle + 90.0f;

            for (int i = 0; i < positions.Count; i++)
            {
                float angle;
                // Sides 0 and 2 use the box angle and sides 1 and 3 use the box angle plus 90°;
                // pins left at side -1 also take the rotated angle.
                if (sideAssignement[i] == 0 || sideAssignement[i] == 2)
                {
                    angle = angle0;
                }
                else
                {
                    angle = angle1;
                }

                CvBox2D box = new CvBox2D(positions[i], size, angle);
                BaseFunctions.DrawFilledBox(cadImage, box, new CvScalar(255.0, 255.0, 255.0));
            }

            return cadImage;
        }

        private IplImage DrawCadImageWithUnifiedSoicPinShape(List<CvPoint2D32f> positions)
        {
            IplImage cadImage = new IplImage(imageWidth, imageHeight, BitDepth.U8, 3);

            CvSize2D32f size = new CvSize2D32f(InputLength1 * parameters.Length1Scale, InputLength2 * parameters.Length2Scale);

            // All SOIC pins share one orientation, chosen by which side pair holds more pins; a
            // tie uses the rotated angle.
            int horiziontalPins = sidePinCount[0] + sidePinCount[2];
            int verticalPins = sidePinCount[1] + sidePinCount[3];
            float angle;

            if (horiziontalPins > verticalPins)
            {
                angle = boundingBox.Angle;
            }
            else
            {
                angle = boundingBox.Angle + 90.0f;
            }

            for (int i = 0; i < positions.Count; i++)
            {
                CvBox2D box = new CvBox2D(positions[i], size, angle);
                BaseFunctions.DrawFilledBox(cadImage, box, new CvScalar(255.0, 255.0, 255.0));
            }

            return cadImage;
        }

        private IplImage DrawCadImageWithUnifiedCircularPinShape(List<CvPoint2D32f> positions)
        {
            IplImage cadImage = new IplImage(imageWidth, imageHeight, BitDepth.U8, 3);

            // Convert.ToInt32 rounds to the nearest integer with ties to even; for example,
            // InputLength1 10 with the default scale gives radius 9.
            int radius = Convert.ToInt32(InputLength1 * parameters.RadiusScale);

            for (int i = 0; i < positions.Count; i++)
            {
                CvPoint center = new CvPoint(Convert.ToInt32(positions[i].X), Convert.ToInt32(positions[i].Y));
                // A thickness of -1 fills the circle; the center coordinates are rounded the same
                // way as the radius.
                cadImage.DrawCircle(center, radius, new CvScalar(255.0, 255.0, 255.0), -1, LineType.AntiAlias);
            }

            return cadImage;
        }

        private void AssignEachPinToAComponentSide(List<CvPoint2D32f> positions)
        {
            // The oriented box fitted around all positions defines the four sides; corners j and
            // j+1 from BoxPoints bound side j.
            boundingBox = BaseFunctions.CreateOrientedBoundingBox(positions);
            boundingBoxPoints = boundingBox.BoxPoints();

            sideAssignement = new int[positions.Count];
            sidePinCount = new int[4];
            sidePinCount[0] = 0; sidePinCount[1] = 0; sidePinCount[2] = 0; sidePinCount[3] = 0;

            for (int i = 0; i < positions.Count; i++)
            {
                sideAssignement[i] = -1;
                // check associated component side
                for (int j = 0; j < 4; j++)
                {
                    // k wraps around, so side 3 runs from corner 3 back to corner 0.
                    int k = (j + 1) % 4;

                    float lambda1;
                    float lambda2;
                    float lambda3;

                    // Coordinates are taken relative to the triangle formed by corners j and k and
                    // the box center; the four such triangles together cover the box, one wedge
                    // per side.
                    ImageToMotorConversionAlgorithm.CalculateBarycentricCoordinates(positions[i], boundingBoxPoints[j], boundingBoxPoints[k], boundingBox.Center, out lambda1, out lambda2, out lambda3);

                    // The first side whose check passes wins, so a pin that passes for two sides
                    // goes to the lower index; a pin that passes for none keeps -1.
                    if (ImageToMotorConversionAlgorithm.CheckBarycentricCoordinates(lambda1, lambda2, lambda3))
                    {
                        this.sideAssignement[i] = j;
                        this.sidePinCount[j]++;
                        break;
                    }
                }
            }
        }

       

    }
}
