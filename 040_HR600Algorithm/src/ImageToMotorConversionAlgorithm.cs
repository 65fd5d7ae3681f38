/*
 * Converts a point in image pixels into an integer motor position by barycentric interpolation
 * inside a small set of triangles whose corners are known in both image and motor coordinates.
 * Calibration is a separate flow: a regular grid of motor positions is built from the start and
 * end positions, the caller records the image position of each node, and both grids can be saved,
 * reloaded and filtered for outlier markers. Triangle corners are set in pairs, stored as text
 * files under savePath, and loading them sets alreadyCalibrated. OnExecute reads InputPoint, picks
 * a triangle, interpolates its motor corners and writes OutputMotorPosition.
 */
using System;
using System.IO;
using OpenCvSharp;
using DorviTro.Algorithms;
using DorviTro.Core.Diagnostics;
using System.Collections.Generic;
using System.Globalization;

namespace HR600Algorithm
{
    /// <summary>
    /// Holds two independent data sets: the calibration grids (motorPositionsGrid,
    /// imagePositionsGrid) and the triangle pair (triangles, motorTriangles); OnExecute uses only
    /// the triangles, while the grids serve calibration, export, visualisation and outlier
    /// filtering.
    /// </summary>
    public class ImageToMotorConversionAlgorithm : Algorithm
    {
        #region parameters
        
        /// <summary>
        /// Returns the one parameter instance created with this object; OnInitInstance hands the
        /// same reference to the base class, so values changed through either are seen by both.
        /// </summary>
        public ImageToMotorConversionAlgorithmParameters Parameters
        {
            get { return this.parameters; }
        }
        
        /// <summary>
        /// Start and end positions bound the motor grid: InitStepSize divides their difference by
        /// the grid count minus one, so a change takes effect at the next BuildMotorPositionsGrid
        /// call, not on a grid already built.
        /// </summary>
        public int MotorStartPositionX
        {
            get { return this.motorStartPositionX; }
            set { this.motorStartPositionX = value; }
        }

        public int MotorStartPositionY
        {
            get { return this.motorStartPositionY; }
            set { this.motorStartPositionY = value; }
        }


       

        public int MotorEndPositionX
        {
            get { return this.motorEndPositionX; }
            set { this.motorEndPositionX = value; }
        }

        public int MotorEndPositionY
        {
            get { return this.motorEndPositionY; }
            set { this.motorEndPositionY = value; }
        }

        /// <summary>
        /// Used as a plain string prefix: every file path is savePath followed by a relative name
        /// with a subfolder, so the value must end with a directory separator or the two parts run
        /// together.
        /// </summary>
        public string SavePath
        {
            get { return this.savePath; }
            set { this.savePath = value; }
        }

        /// <summary>
        /// Set by LoadTrianglesFromFile, which makes it true only when both triangle files load,
        /// and read by CalculatePickerOnGlassScale, which returns 0 while it is false; setting it
        /// by hand bypasses that gate.
        /// </summary>
        public bool AlreadyCalibrated
        {
            get { return this.alreadyCalibrated; }
            set { this.alreadyCalibrated = value; }
        }
          

        #endregion

        #region Data accessors
        /// <summary>
        /// Unboxes the input item registered under DataNames.InputPoint, so it needs OnInitInstance
        /// to have registered the item and a CvPoint2D32f to have been stored there.
        /// </summary>
        public CvPoint2D32f InputPoint
        {
            get { return (CvPoint2D32f)Data.Inputs[DataNames.InputPoint].Item; }

            set { Data.Inputs[DataNames.InputPoint].Item = value; }
        }

        /// <summary>
        /// Private setter: only OnExecute writes the result, including the (0, 0) it publishes when
        /// conversion fails.
        /// </summary>
        public CvPoint OutputMotorPosition
        {
            get { return (CvPoint)Data.Outputs[DataNames.OutputMotorPosition].Item; }
            private set { Data.Outputs[DataNames.OutputMotorPosition].Item = value; }
        }

        #endregion

        /// <summary>
        /// Keys under which the parameter values are stored; each constant equals its member name,
        /// and the accessors below use the same strings to index Parameters.
        /// </summary>
        public struct ParameterNames
        {
            public const string NumberOfGridPositionsX = "NumberOfGridPositionsX";
            public const string NumberOfGridPositionsY = "NumberOfGridPositionsY";
            public const string MaxDeviationFromMeanSquareDistance = "MaxDeviationFromMeanSquareDistance";
            public const string ApproximateImageToMotorConversionFactorX = "ApproximateImageToMotorConversionFactorX";
            public const string ApproximateImageToMotorConversionFactorY = "ApproximateImageToMotorConversionFactorY";
            
        }

        /// <summary>
        /// Algorithm parameter class
        /// </summary>
        public class ImageToMotorConversionAlgorithmParameters : AlgorithmParameters
        {
            #region Constructor

            /// <summary>
            /// Registers each parameter with its default: the grid counts as boxed int and the
            /// other three as boxed double, which must match the (int) and (double) unboxing casts
            /// in the accessors below.
            /// </summary>
            public ImageToMotorConversionAlgorithmParameters()
            {
                //Add parameters with default values
                Parameters.Add(ParameterNames.NumberOfGridPositionsX, 32);
                Parameters.Add(ParameterNames.NumberOfGridPositionsY, 32);
                // Default tolerance for CheckDistance: a neighbour distance is accepted when it
                // differs from the stored mean by less than 100 pixels in absolute value.
                Parameters.Add(ParameterNames.MaxDeviationFromMeanSquareDistance, 100.0);
                Parameters.Add(ParameterNames.ApproximateImageToMotorConversionFactorX, 97.0);
                Parameters.Add(ParameterNames.ApproximateImageToMotorConversionFactorY, 97.0);

            }
            #endregion

            #region Parameter accessors

            /// <summary>
            /// Both grid arrays are sized from these counts in InitPositionGrids and every grid
            /// loop bounds itself by them, so InitPositionGrids must run again after they change,
            /// as both load methods do.
            /// </summary>
            public int NumberOfGridPositionsX
            {
                get { return (int)Parameters[ParameterNames.NumberOfGridPositionsX]; }
                set { UpdateParameter(ParameterNames.NumberOfGridPositionsX, value); }
            }

            public int NumberOfGridPositionsY
            {
                get { return (int)Parameters[ParameterNames.NumberOfGridPositionsY]; }
                set { UpdateParameter(ParameterNames.NumberOfGridPositionsY, value); }
            }

            /// <summary>
            /// CheckDistance compares it against the absolute difference between a measured
            /// distance and the stored mean with a strict less-than, so a value of 0 rejects every
            /// neighbour.
            /// </summary>
            public double MaxDeviationFromMeanSquareDistance
            {
                get { return (double)Parameters[ParameterNames.MaxDeviationFromMeanSquareDistance]; }
                set { UpdateParameter(ParameterNames.MaxDeviationFromMeanSquareDistance, value); }
            }


            public double ApproximateImageToMotorConversionFactorX
            {
                get { return (double)Parameters[ParameterNames.ApproximateImageToMotorConversionFactorX]; }
                set { UpdateParameter(ParameterNames.ApproximateImageToMotorConversionFactorX, value); }
            }


            public double ApproximateImageToMotorConversionFactorY
            {
                get { return (double)Parameters[ParameterNames.ApproximateImageToMotorConversionFactorY]; }
                set { UpdateParameter(ParameterNames.ApproximateImageToMotorConversionFactorY, value); }
            }
           
           
            #endregion
        }

        /// <summary>
        /// Protected structure that contains data names as constants
        /// Used by the method OnInitInstance
        /// </summary>
        protected struct DataNames
        {
            /// <summary>
            /// Keys for the input and output data items; the accessors InputPoint and
            /// OutputMotorPosition look the items up by these same strings.
            /// </summary>
            public const string InputPoint = "InputPoint";
            public const string OutputMotorPosition = "OutputMotorPosition";
        }

        /// <summary>
        /// One candidate per triangle tried by CalculateBarycentricCoordinates, kept so the
        /// least-bad triangle can still be chosen when none contains the point.
        /// </summary>
        private struct interpolationResult
        {
            public int triangleIndex;
            public float lambda1, lambda2, lambda3;
        }

        private ImageToMotorConversionAlgorithmParameters parameters = new ImageToMotorConversionAlgorithmParameters();

        // Name of the files that contain the mapping between motor positions and image field positions
        private const string MotorTrianglesFileName = "ImageToMotor\\trianglesMotor.txt";
        private const string ImageTrianglesFileName = "ImageToMotor\\trianglesImage.txt";
        /// <summary>
        /// The .dat files are binary grids and the .txt files hold the same grids as text; like the
        /// triangle files, all of them are resolved relative to savePath.
        /// </summary>
        private const string motorPositionsFileName = "BottomCamera\\motorPositionsGrid.dat";
        private const string imagePositionsFileName = "BottomCamera\\imagePositionsGrid.dat";
        private const string motorPositionsTextFileName = "BottomCamera\\motorPositionsGrid.txt";
        private const string imagePositionsTextFileName = "BottomCamera\\imagePositionsGrid.txt";
        private const string mapVisualizationImageFileName = "BottomCamera\\mapVisualization.png";
       
        /// <summary>
        /// Relative default, resolved against the process working directory by the file APIs.
        /// </summary>
        private string savePath = "..\\";  // = path for the data files

        // mapping between image field and motor positions: TriangleMesh
        private int numberOfTriangles = 4;
        /// <summary>
        /// Default motor span; with the default 32 × 32 grid InitStepSize derives step sizes of 600
        /// in X and 2459 in Y from these four values.
        /// </summary>
        private int motorStartPositionX = -2984;
        private int motorStartPositionY = 152032;
        private int motorEndPositionX = 15604;
        private int motorEndPositionY = 228275;
        /// <summary>
        /// Motor increment between neighbouring grid nodes, set by InitStepSize and 0 before its
        /// first call.
        /// </summary>
        private int stepSizeX;
        private int stepSizeY;

        /// <summary>
        /// Indexed [i, j] with i below NumberOfGridPositionsX and j below NumberOfGridPositionsY;
        /// null until InitPositionGrids or a successful load allocates it.
        /// </summary>
        private CvPoint[,] motorPositionsGrid;
        /// <summary>
        /// Image position of the node with the same indices; a point counts as missing when IsValid
        /// fails, for example the (-1, -1) written by DeleteOutliersFromImageMap.
        /// </summary>
        private CvPoint2D32f[,] imagePositionsGrid;

        /// <summary>
        /// CalculateMeanDistancesXYWithOutlierElimination, the variant DeleteOutliersFromImageMap
        /// calls, stores a trimmed mean of plain distances in pixels in these two fields.
        /// </summary>
        private double meanSquareDistanceX; // mean square distance between two neighboring points in x-direction (using euclidean norm squared)
        private double meanSquareDistanceY; // mean square distance between two neighboring points in y-direction (using euclidean norm squared)

        /// <summary>
        /// Triangle k has image corners triangles[k, 0..2] and motor corners motorTriangles[k,
        /// 0..2] in the same order, so a barycentric weight found in image space applies to the
        /// motor corner with the same indices.
        /// </summary>
        private CvPoint2D32f[,] triangles;
        private CvPoint2D32f[,] motorTriangles;
        private bool alreadyCalibrated;


        #region Calibrating from input points

        /// <summary>
        /// Fills motorPositionsGrid in raster order: X advances by stepSizeX per i, Y restarts at
        /// the start value for each i and advances by stepSizeY per j; InitPositionGrids must run
        /// first. Because the step is rounded the last node can miss the end value: with defaults
        /// -2984 + 31 · 600 = 15616, not 15604.
        /// </summary>
        public void BuildMotorPositionsGrid()
        {
            InitStepSize();
            int currentPositionX = motorStartPositionX;
            int currentPositionY = motorStartPositionY;

            for (int i = 0; i < parameters.NumberOfGridPositionsX; i++)
            {
                for (int j = 0; j < parameters.NumberOfGridPositionsY; j++)
                {
                    motorPositionsGrid[i, j] = new CvPoint(currentPositionX, currentPositionY);
                    currentPositionY += stepSizeY;
                }
                currentPositionX += stepSizeX;
                // Reset so every column i starts again at motorStartPositionY.
                currentPositionY = motorStartPositionY;
            }
        }

        /// <summary>
        /// Allocates both grids fresh and drops any earlier contents, so it must run before
        /// BuildMotorPositionsGrid and before any SetImagePosition call.
        /// </summary>
        public void InitPositionGrids()
        {
            motorPositionsGrid = new CvPoint[parameters.NumberOfGridPositionsX, parameters.NumberOfGridPositionsY];
            imagePositionsGrid = new CvPoint2D32f[parameters.NumberOfGridPositionsX, parameters.NumberOfGridPositionsY];
        }

        /// <summary>
        /// Plain array access; indices outside the grid throw IndexOutOfRangeException, and a null
        /// grid throws before that.
        /// </summary>
        public CvPoint GetMotorPosition(int i, int j)
        {
            return motorPositionsGrid[i, j];
        }

        /// <summary>
        /// Stores the measured image position of node [i, j]; a negative or NaN point is treated as
        /// missing by IsValid in every later step.
        /// </summary>
        public void SetImagePosition(int i, int j, CvPoint2D32f p)
        {
            imagePositionsGrid[i, j] = p;
        }

        #endregion

        #region Data files

        /// <summary>
        /// Binary layout of each file: Int32 count X, Int32 count Y, then X · Y coordinate pairs in
        /// [i, j] order with j running fastest; motor pairs are Int32, image pairs are floats
        /// widened to double. Existing files are deleted first because FileMode.CreateNew throws
        /// when the file exists.
        /// </summary>
        public void WriteCalibrationDataToFiles()
        {
            if (File.Exists(savePath + motorPositionsFileName))
            {
                File.Delete(savePath + motorPositionsFileName);
            }
            if (File.Exists(savePath + imagePositionsFileName))
            {
                File.Delete(savePath + imagePositionsFileName);
            }

            FileStream motorPositionsFile = new FileStream(savePath + motorPositionsFileName, FileMode.CreateNew);
            BinaryWriter motorPositionsWriter = new BinaryWriter(motorPositionsFile);

            // The counts lead each file so LoadCalibrationDataFromFiles can check that both files
            // describe the same grid before reading any pair.
            motorPositionsWriter.Write(parameters.NumberOfGridPositionsX);
            motorPositionsWriter.Write(parameters.NumberOfGridPositionsY);

            for (int i = 0; i < parameters.NumberOfGridPositionsX; i++)
            {
                for (int j = 0; j < parameters.NumberOfGridPositionsY; j++)
                {
                    motorPositionsWriter.Write(motorPositionsGrid[i, j].X);
                    motorPositionsWriter.Write(motorPositionsGrid[i, j].Y);
                }
            }
            motorPositionsWriter.Close();
            motorPositionsFile.Close();


            FileStream imagePositionsFile = new FileStream(savePath + imagePositionsFileName, FileMode.CreateNew);
            BinaryWriter imagePositionsWriter = new BinaryWriter(imagePositionsFile);

            imagePositionsWriter.Write(parameters.NumberOfGridPositionsX);
            imagePositionsWriter.Write(parameters.NumberOfGridPositionsY);

            for (int i = 0; i < parameters.NumberOfGridPositionsX; i++)
            {
                for (int j = 0; j < parameters.NumberOfGridPositionsY; j++)
                {
                    // Widened to double here and narrowed back to float by the loader, so the
                    // stored float values come back exactly.
                    imagePositionsWriter.Write((double)imagePositionsGrid[i, j].X);
                    imagePositionsWriter.Write((double)imagePositionsGrid[i, j].Y);
                }
            }
            imagePositionsWriter.Close();
            imagePositionsFile.Close();
        }

		// added for simple kontrolling
        /// <summary>
        /// Write calibration data to text files
        /// </summary>
        public void WriteCalibrationDataToTextFiles()
        {
            // Text layout mirrors the binary one: two lines with the counts, then one x,y line per
            // node in [i, j] order. Invariant culture keeps the decimal mark a point, so the comma
            // stays an unambiguous separator.
            if (File.Exists(savePath + motorPositionsTextFileName))
            {
                File.Delete(savePath + motorPositionsTextFileName);
            }
            if (File.Exists(savePath + imagePositionsTextFileName))
            {
                File.Delete(savePath + imagePositionsTextFileName);
            }

            //define TextWriter
            TextWriter motorPositionsWriter = new StreamWriter(savePath + motorPositionsTextFileName);

            motorPositionsWriter.WriteLine(parameters.NumberOfGridPositionsX.ToString(CultureInfo.InvariantCulture));
            motorPositionsWriter.WriteLine(parameters.NumberOfGridPositionsY.ToString(CultureInfo.InvariantCulture));

            for (int i = 0; i < parameters.NumberOfGridPositionsX; i++)
            {
                for (int j = 0; j < parameters.NumberOfGridPositionsY; j++)
                {
                    motorPositionsWriter.Write(motorPositionsGrid[i, j].X.ToString(CultureInfo.InvariantCulture));
                    motorPositionsWriter.Write(",");
                    motorPositionsWriter.WriteLine(motorPositionsGrid[i, j].Y.ToString(CultureInfo.InvariantCulture));
                }
            }

            motorPositionsWriter.Close();

            //define TextWriter
            TextWriter imagePositionsWriter = new StreamWriter(savePath + imagePositionsTextFileName);

            imagePositionsWriter.WriteLine(parameters.NumberOfGridPositionsX.ToString(CultureInfo.InvariantCulture));
            imagePositionsWriter.WriteLine(parameters.NumberOfGridPositionsY.ToString(CultureInfo.InvariantCulture));

            for (int i = 0; i < parameters.NumberOfGridPositionsX; i++)
            {
                for (int j = 0; j < parameters.NumberOfGridPositionsY; j++)
                {
                    imagePositionsWriter.Write(((double)imagePositionsGrid[i, j].X).ToString(CultureInfo.InvariantCulture));
                    imagePositionsWriter.Write(",");
                    imagePositionsWriter.WriteLine(((double)imagePositionsGrid[i, j].Y).ToString(CultureInfo.InvariantCulture));
                }
            }

            imagePositionsWriter.Close();
        }
        
        
        public void LoadCalibrationDataFromFiles()
        {
            // Missing files only log and return, leaving the current grids and parameters
            // unchanged.
            if (!File.Exists(savePath + motorPositionsFileName) || (!File.Exists(savePath + imagePositionsFileName)))
            {
                DorviTro.Core.Diagnostics.Trace.WriteInfo("No valid image to motor calibration data was found.");
                return;
            }

            // Both files stay open together because their pairs are read interleaved, one node at
            // a time from each.
            FileStream motorPositionsFile = new FileStream(savePath + motorPositionsFileName, FileMode.Open, FileAccess.Read);
            BinaryReader motorPositionsReader = new BinaryReader(motorPositionsFile);

            FileStream imagePositionsFile = new FileStream(savePath + imagePositionsFileName, FileMode.Open, FileAccess.Read);
            BinaryReader imagePositionsReader = new BinaryReader(imagePositionsFile);

            int numberOfGridPositionsXInFile = motorPositionsReader.ReadInt32();
            int numberOfGridPositionsYInFile = motorPositionsReader.ReadInt32();
            int numberOfGridPositionsXInFileImage = imagePositionsReader.ReadInt32();
            int numberOfGridPositionsYInFileImage = imagePositionsReader.ReadInt32();


            // On differing headers every reader and stream is closed and the method returns with
            // grids and parameters untouched.
            if (numberOfGridPositionsXInFile != numberOfGridPositionsXInFileImage || numberOfGridPositionsYInFile != numberOfGridPositionsYInFileImage)
            {
                motorPositionsReader.Close();
                motorPositionsFile.Close();
                imagePositionsReader.Close();
                imagePositionsFile.Close();
                DorviTro.Core.Diagnostics.Trace.WriteInfo("Calibration data of image to motor conversion cannot be used because of different grid sizes in the data files.");
                return;
            }

            // The file's grid size replaces the configured one; InitPositionGrids follows so the
            // arrays match the new counts before any pair is read.
            parameters.NumberOfGridPositionsX = numberOfGridPositionsXInFile;
            parameters.NumberOfGridPositionsY = numberOfGridPositionsYInFile;

            this.InitPositionGrids();

            for (int i = 0; i < parameters.NumberOfGridPositionsX; i++)
            {
                for (int j = 0; j < parameters.NumberOfGridPositionsY; j++)
                {
                    // A file shorter than its header promises ends in EndOfStreamException from
                    // BinaryReader, after the parameters and grids have already been replaced.
                    this.motorPositionsGrid[i, j].X = motorPositionsReader.ReadInt32();
                    this.motorPositionsGrid[i, j].Y = motorPositionsReader.ReadInt32();

                    this.imagePositionsGrid[i, j].X = (float)imagePositionsReader.ReadDouble();
                    this.imagePositionsGrid[i, j].Y = (float)imagePositionsReader.ReadDouble();
                }
            }
         
            motorPositionsReader.Close();
            motorPositionsFile.Close();

            imagePositionsReader.Close();
            imagePositionsFile.Close();
        } //LoadCalibrationDataFromFiles


        // added for simple kontrolling
        /// <summary>
        /// Load calibration data from text files
        /// </summary>
        public void LoadCalibrationDataFromTextFiles()
        {
            // Same flow as LoadCalibrationDataFromFiles over the text files: existence check,
            // header comparison, then one line from each file per node.
            if (!File.Exists(savePath + motorPositionsTextFileName) || (!File.Exists(savePath + imagePositionsTextFileName)))
            {
                DorviTro.Core.Diagnostics.Trace.WriteInfo("No valid image to motor calibration data was found.");
                return;
            }

            TextReader motorPositionsReader = new StreamReader(savePath + motorPositionsTextFileName);
            TextReader imagePositionsReader = new StreamReader(savePath + imagePositionsTextFileName);

            // Convert.ToInt32 of a null string returns 0, so two empty files give counts of 0 on
            // both sides, pass the comparison and leave grids of size 0 × 0.
            int numberOfGridPositionsXInFile = Convert.ToInt32(motorPositionsReader.ReadLine());
            int numberOfGridPositionsYInFile = Convert.ToInt32(motorPositionsReader.ReadLine());
            int numberOfGridPositionsXInFileImage = Convert.ToInt32(imagePositionsReader.ReadLine());
            int numberOfGridPositionsYInFileImage = Convert.ToInt32(imagePositionsReader.ReadLine());

            if (numberOfGridPositionsXInFile != numberOfGridPositionsXInFileImage || numberOfGridPositionsYInFile != numberOfGridPositionsYInFileImage)
            {
                motorPositionsReader.Close();
                imagePositionsReader.Close();
                DorviTro.Core.Diagnostics.Trace.WriteInfo("Calibration data of image to motor conversion cannot be used because of different grid sizes in the data files.");
                return;
            }

            parameters.NumberOfGridPositionsX = numberOfGridPositionsXInFile;
            parameters.NumberOfGridPositionsY = numberOfGridPositionsYInFile;

            this.InitPositionGrids();

            for (int i = 0; i < parameters.NumberOfGridPositionsX; i++)
            {
                for (int j = 0; j < parameters.NumberOfGridPositionsY; j++)
                {
                    string lineMotorPos = motorPositionsReader.ReadLine();
                    // Splitting on ',' matches the writer's invariant-culture output; a line with
                    // fewer than two fields throws IndexOutOfRangeException.
                    string[] valueMotorPos = lineMotorPos.Split(',');
                    this.motorPositionsGrid[i, j].X = Convert.ToInt32(valueMotorPos[0]);
                    this.motorPositionsGrid[i, j].Y = Convert.ToInt32(valueMotorPos[1]);

                    string lineImagePos = imagePositionsReader.ReadLine();
                    string[] valueImagePos = lineImagePos.Split(',');
                    this.imagePositionsGrid[i, j].X = (float)Convert.ToDouble(valueImagePos[0], CultureInfo.InvariantCulture);
                    this.imagePositionsGrid[i, j].Y = (float)Convert.ToDouble(valueImagePos[1], CultureInfo.InvariantCulture);
                }
            }

            motorPositionsReader.Close();

            imagePositionsReader.Close();

        } //LoadCalibrationDataFromTextFiles


        #endregion

        #region Chessboard analysis

        public CvPoint2D64f[][] CreateLinesArray()
        {
            // Builds one polyline per grid row and one per column: first NumberOfGridPositionsX
            // arrays with fixed i and j running, then NumberOfGridPositionsY arrays with fixed j.
            // A 32 × 32 grid gives 64 lines of 32 points. Sizes come from the array itself, not
            // the parameters, and missing points are copied as they are.
            int numberOfGridPositionsX = this.imagePositionsGrid.GetLength(0);
            int numberOfGridPositionsY = this.imagePositionsGrid.GetLength(1);
            int numberOfLines = numberOfGridPositionsX + numberOfGridPositionsY;

            CvPoint2D64f[][] lines = new CvPoint2D64f[numberOfLines][];
            int lineIndex = 0;

            // Horizontal lines
            for (int i = 0; i < numberOfGridPositionsX; i++)
            {
                lines[lineIndex] = new CvPoint2D64f[numberOfGridPositionsY];
                for (int j = 0; j < numberOfGridPositionsY; j++)
                {
                    lines[lineIndex][j] = new CvPoint2D64f((double)this.imagePositionsGrid[i, j].X, (double)this.imagePositionsGrid[i, j].Y);
                }
                lineIndex++;
            }

            // Vertical lines
            for (int j = 0; j < numberOfGridPositionsY; j++)
            {
                lines[lineIndex] = new CvPoint2D64f[numberOfGridPositionsX];
                for (int i = 0; i < numberOfGridPositionsX; i++)
                {
                    lines[lineIndex][i] = new CvPoint2D64f((double)this.imagePositionsGrid[i, j].X, (double)this.imagePositionsGrid[i, j].Y);
                }
                lineIndex++;
            }

            return lines;
        } //CreateLinesArray

        public void VisualizeMap()
        {
            // Fixed 1280 × 1024 canvas with three 8-bit channels, cleared to black; points outside
            // it are not visible in the saved image.
            IplImage visualisation = new IplImage(1280, 1024, BitDepth.U8, 3);
            visualisation.SetZero();
            // OpenCV colours are in B, G, R order, so (0, 0, 255) draws red.
            CvScalar color = new CvScalar(0, 0, 255);
            for (int i = 0; i < parameters.NumberOfGridPositionsX; i++)
            {
                for (int j = 0; j < parameters.NumberOfGridPositionsY; j++)
                {
                    if (IsValid(this.imagePositionsGrid[i, j]))
                    {
                        int x = Convert.ToInt32(this.imagePositionsGrid[i, j].X);
                        int y = Convert.ToInt32(this.imagePositionsGrid[i, j].Y);
                        // Radius 4 pixels, and a thickness of -1 fills the circle; Convert.ToInt32
                        // rounds halves to even, so 2.5 becomes 2.
                        visualisation.Circle(x, y, 4, color, -1);
                    }
                }
            }

            visualisation.SaveImage(savePath + mapVisualizationImageFileName);
            // Keeps the managed image wrapper reachable up to this point, so the garbage collector
            // cannot finalize it during the SaveImage call.
            GC.KeepAlive(visualisation);
        }

        /// <summary>
        /// Method calculates mean distances between neighboring grid points in x and y direction, if they are not a false marker
        /// Compare: quadratic euclidean norm
        /// Info: not used any more
        /// </summary>
        private void CalculateMeanDistancesXY()
        {
            // The X sum takes pairs that differ in j ([i, j-1] and [i, j]), the Y sum pairs that
            // differ in i; only pairs with both points valid count. With no valid pair the
            // division is 0.0 / 0 and the mean becomes NaN.
            double squareSum = 0.0;
            int numberOfValidDistancesX = 0;
            for (int i = 0; i < parameters.NumberOfGridPositionsX; i++)
            {
                for (int j = 1; j < parameters.NumberOfGridPositionsY; j++)
                {
                    if (IsValid(this.imagePositionsGrid[i, j - 1]) && IsValid(this.imagePositionsGrid[i, j]))
                    {
                        squareSum += BaseFunctions.SquareDistance(
                            this.imagePositionsGrid[i, j - 1],
                            this.imagePositionsGrid[i, j]);
                        numberOfValidDistancesX++;
                    }
                }
            }
            this.meanSquareDistanceX = squareSum / numberOfValidDistancesX;

            squareSum = 0.0;
            int numberOfValidDistancesY = 0;
            for (int j = 0; j < parameters.NumberOfGridPositionsY; j++)
            {
                for (int i = 1; i < parameters.NumberOfGridPositionsX; i++)
                {
                    if (IsValid(this.imagePositionsGrid[i - 1, j]) && IsValid(this.imagePositionsGrid[i, j]))
                    {
                        squareSum += BaseFunctions.SquareDistance(
                            this.imagePositionsGrid[i - 1, j],
                            this.imagePositionsGrid[i, j]);
                        numberOfValidDistancesY++;
                    }
                }
            }
            this.meanSquareDistanceY = squareSum / numberOfValidDistancesY;
        }

        /// <summary>
        /// Method calculates mean distances between neighboring grid points in x and y direction, if they are not a false marker
        /// Outlier elimination: the smallest and largest tenth of the distances are ignored
        /// Compare: euclidean norm
        /// </summary>
        private void CalculateMeanDistancesXYWithOutlierElimination()
        {
            // Collects Euclidean distances of valid neighbour pairs along j into the X list, sorts
            // them and averages after dropping Count / 10 values at each end. Example: 25
            // distances give a bound of 2, so sorted entries 2 to 22 (21 values) are averaged;
            // fewer than 10 distances drop nothing.
            List<double> listDistanceX = new List<double>();
            double distanceSumX = 0.0;
            int numberOfValidDistancesX = 0;
            for (int i = 0; i < parameters.NumberOfGridPositionsX; i++)
            {
                for (int j = 1; j < parameters.NumberOfGridPositionsY; j++)
                {
                    if (IsValid(this.imagePositionsGrid[i, j - 1]) && IsValid(this.imagePositionsGrid[i, j]))
                    {
                        double distance = BaseFunctions.Distance(
                            this.imagePositionsGrid[i, j - 1],
                            this.imagePositionsGrid[i, j]);

                        listDistanceX.Add(distance);
                    }
                }
            }

            listDistanceX.Sort();

            // Outlier elimination
            int boundValuesX = listDistanceX.Count / 10;
            for (int k = boundValuesX; k < listDistanceX.Count - boundValuesX; k++)
            {
                distanceSumX += listDistanceX[k];
                numberOfValidDistancesX++;
            }

            // An empty list leaves 0.0 / 0, so the mean is NaN, every later CheckDistance
            // comparison against it is false, and every neighbour then counts as deviating.
            this.meanSquareDistanceX = distanceSumX / numberOfValidDistancesX;

            //-------------------------------------------------------------------------------
            List<double> listDistanceY = new List<double>();
            double distanceSumY = 0.0;
            int numberOfValidDistancesY = 0;
            // Same procedure for pairs that differ in i ([i-1, j] and [i, j]), stored in the Y
            // field.
            for (int j = 0; j < parameters.NumberOfGridPositionsY; j++)
            {
                for (int i = 1; i < parameters.NumberOfGridPositionsX; i++)
                {
                    if (IsValid(this.imagePositionsGrid[i - 1, j]) && IsValid(this.imagePositionsGrid[i, j]))
                    {
                        double distance = BaseFunctions.Distance(
                            this.imagePositionsGrid[i - 1, j],
                            this.imagePositionsGrid[i, j]);

                        listDistanceY.Add(distance);
                    }
                }
            }

            listDistanceY.Sort();

            // Outlier elimination
            int boundValuesY = listDistanceY.Count / 10;
            for (int k = boundValuesY; k < listDistanceY.Count - boundValuesY; k++)
            {
                distanceSumY += listDistanceY[k];
                numberOfValidDistancesY++;
            }

            this.meanSquareDistanceY = distanceSumY / numberOfValidDistancesY;
        }

        /// <summary>
        /// Method estimates the mean distances between neighboring grid points in x and y directions
        /// settings: estimate should be: 56 (X) 23.5 (Y)
        /// Info: not used any more
        /// </summary>
        private void EstimateMeanDistancesXY()
        {
            InitStepSize();
            double conversionFactorY = stepSizeY / parameters.ApproximateImageToMotorConversionFactorX;
            double conversionFactorX = stepSizeX / parameters.ApproximateImageToMotorConversionFactorY;
            this.meanSquareDistanceX = conversionFactorY * conversionFactorY;
            this.meanSquareDistanceY = conversionFactorX * conversionFactorX;
            this.meanSquareDistanceX = 56;
            this.meanSquareDistanceY = 23.46;
        }

        /// <summary>
        /// Method checks, if grid point has neighboring grid points, that have to be in a similar Euclidean distance
        /// </summary>
        /// <param name="i">grid index X</param>
        /// <param name="j">grid index Y</param>
        /// <returns>true, if grid point is not a false marker</returns>
        private bool CheckDistancesToNeighbouringGridPoints(int i, int j)
        {
            // A point that is already missing returns true, so DeleteOutliersFromImageMap leaves
            // it as it is.
            CvPoint2D32f p = this.imagePositionsGrid[i, j];
            if (!IsValid(p)) return true;

            int validDistances = 0;
            int invalidDistances = 0;

            // Each of the up to four direct neighbours counts only when it lies inside the grid
            // and is valid; neighbours along i are checked against meanSquareDistanceX, those
            // along j against meanSquareDistanceY.
            if (this.ValidMapIndices(i - 1, j) && IsValid(this.imagePositionsGrid[i - 1, j]))
            {
                if (!CheckDistance(this.imagePositionsGrid[i, j], this.imagePositionsGrid[i - 1, j], this.meanSquareDistanceX)) invalidDistances++;
                validDistances++;
            }

            if (this.ValidMapIndices(i + 1, j) && IsValid(this.imagePositionsGrid[i + 1, j]))
            {
                if (!CheckDistance(this.imagePositionsGrid[i, j], this.imagePositionsGrid[i + 1, j], this.meanSquareDistanceX)) invalidDistances++;
                validDistances++;
            }

            if (this.ValidMapIndices(i, j - 1) && IsValid(this.imagePositionsGrid[i, j - 1]))
            {
                if (!CheckDistance(this.imagePositionsGrid[i, j], this.imagePositionsGrid[i, j - 1], this.meanSquareDistanceY)) invalidDistances++;
                validDistances++;
            }

            if (this.ValidMapIndices(i, j + 1) && IsValid(this.imagePositionsGrid[i, j + 1]))
            {
                if (!CheckDistance(this.imagePositionsGrid[i, j], this.imagePositionsGrid[i, j + 1], this.meanSquareDistanceY)) invalidDistances++;
                validDistances++;
            }

            // Example: an edge point with valid neighbours at distances 55 and 200 against a mean
            // of 56 has two checked and one failing, so it stays; with one neighbour only, with
            // none, or with both failing it is removed.
            if (validDistances < 2) return false; // Point has only one valid neighbour -> not a marker
            if (validDistances == invalidDistances) return false; // Point has only invalid neighbours -> marker false

            return true;
        } //CheckDistancesToNeighbouringGridPoints

        /// <summary>
        /// Accepts when the absolute difference between supposedDistance and the measured distance
        /// is strictly below MaxDeviationFromMeanSquareDistance; with the default 100 and a mean of
        /// 56, a distance of 150 passes (94) and 160 fails (104).
        /// </summary>
        private bool CheckDistance(CvPoint2D32f p1, CvPoint2D32f p2, double supposedDistance)
        {
            double distance = BaseFunctions.Distance(p1, p2);
            if (Math.Abs(supposedDistance - distance) < parameters.MaxDeviationFromMeanSquareDistance) return true;
            return false;
        } //CheckDistance

        /// <summary>
        /// Method deletes all detected grid points, which have neighbours with a wrong euclidian distance to them
        /// </summary>
        public void DeleteOutliersFromImageMap()
        {
            // (-1, -1) fails IsValid, which is how later steps recognise a removed marker.
            CvPoint2D32f newInvalidPoint = new CvPoint2D32f(-1.0f, -1.0f);

            // The means are computed once, from the grid as it is on entry, before any point is
            // removed.
            this.CalculateMeanDistancesXYWithOutlierElimination();

            // The grid is changed in place during the scan, so a point cleared earlier (lower i,
            // or same i and lower j) no longer counts as a neighbour for points checked later; the
            // outcome depends on this scan order.
            for (int i = 0; i < parameters.NumberOfGridPositionsX; i++)
            {
                for (int j = 0; j < parameters.NumberOfGridPositionsY; j++)
                {
                    if (!this.CheckDistancesToNeighbouringGridPoints(i, j))
                    {
                        imagePositionsGrid[i, j] = newInvalidPoint;
                    }
                }
            }
        }

        /// <summary>
        /// Method checks if grid point [i,j] exists in array
        /// </summary>
        /// <param name="i">grix index i</param>
        /// <param name="j">grix index j</param>
        /// <returns>true, if grix index in borders</returns>
        private bool ValidMapIndices(int i, int j)
        {
            // Bounds come from the parameters, which match the array sizes only while
            // InitPositionGrids has run after the last change of the counts.
            if (i < 0 || j < 0) return false;
            if (i >= parameters.NumberOfGridPositionsX || j >= parameters.NumberOfGridPositionsY) return false;
            else return true;
        }
        #endregion

        #region Triangle interpolation

        /// <summary>
        /// set x and y step sizes from the motor start and end positions
        /// </summary>
        private void InitStepSize()
        {
            // we need to divide the stages used to record the image data by the grid size to get the increment per raster point
            // x-stage direction is used with X index as well as Y index!!!
            stepSizeX = Convert.ToInt32(
                (double)(this.motorEndPositionX - this.motorStartPositionX) / (double)(parameters.NumberOfGridPositionsX - 1));
            // Example with defaults: (228275 − 152032) / 31 = 2459.45, rounded to 2459; X gives
            // 18588 / 31 = 599.6, rounded to 600. A count of 1 makes the divisor 0, and the
            // infinite or NaN quotient makes Convert.ToInt32 throw OverflowException.
            stepSizeY = Convert.ToInt32(
                (double)(this.motorEndPositionY - this.motorStartPositionY) / (double)(parameters.NumberOfGridPositionsY - 1));
        }

        /// <summary>
        /// Sets the mesh to two triangles and allocates both corner arrays as [2, 3], discarding
        /// earlier corners; this shape fixes both how many triangles
        /// CalculateBarycentricCoordinates scans and how many lines LoadArrayFromFile reads per
        /// file.
        /// </summary>
        public void InitTriangleMeshes()
        {
            // we also need two triangle meshes to enable good primary interpolation by extrapolation
            numberOfTriangles = 2;
            triangles = new CvPoint2D32f[numberOfTriangles, 3];
            motorTriangles = new CvPoint2D32f[numberOfTriangles, 3];
        }

        /// <summary>
        /// set entries from the triangle meshes
        /// </summary>
        /// <param name="index"> int for triangle </param>
        /// <param name="imagePos">image coordiante</param>
        /// <param name="motorPos">motor coordinate</param>
        public void SetTriangleEntries(int index, CvPoint2D32f imagePos, CvPoint2D32f motorPos)
        {
            // Each index names a calibration point whose image and motor positions are copied into
            // every triangle slot that shares that corner, so triangles with a common corner hold
            // the same values; indices 0 to 3 fill two slots each, index 4 fills the third corner
            // of triangles 0 to 3, and any other index is ignored.
            switch (index)
            {
                case 0:
                    triangles[0, 0] = imagePos;			// 0			// 1
                    motorTriangles[0, 0] = motorPos;	//          oo                  
                    triangles[3, 1] = imagePos;         // 2		// 3		
                    motorTriangles[3, 1] = motorPos;
                    break;
                case 1:
                    triangles[0, 1] = imagePos;
                    motorTriangles[0, 1] = motorPos;
                    triangles[1, 0] = imagePos;
                    motorTriangles[1, 0] = motorPos;
                    break;
                case 2:
                    triangles[2, 1] = imagePos;
                    motorTriangles[2, 1] = motorPos;
                    triangles[3, 0] = imagePos;
                    motorTriangles[3, 0] = motorPos;
                    break;
                case 3:
                    triangles[1, 1] = imagePos;
                    motorTriangles[1, 1] = motorPos;
                    triangles[2, 0] = imagePos;
                    motorTriangles[2, 0] = motorPos;
                    break;
                case 4:
                    triangles[0, 2] = imagePos;
                    motorTriangles[0, 2] = motorPos;
                    triangles[1, 2] = imagePos;
                    motorTriangles[1, 2] = motorPos;
                    triangles[2, 2] = imagePos;
                    motorTriangles[2, 2] = motorPos;
                    triangles[3, 2] = imagePos;
                    motorTriangles[3, 2] = motorPos;
                    break;
            }
        }


        /// <summary>
        /// set entries from the triangle meshes
        /// </summary>
        /// <param name="index"> int for triangle </param>
        /// <param name="imagePos">image coordiante</param>
        /// <param name="motorPos">motor coordinate</param>
        public void SetTriangleEntries2(int index, CvPoint2D32f imagePos, CvPoint2D32f motorPos)
        {
            // Splits a quadrilateral of points 0 to 3 into triangle 0 = (0, 2, 3) and triangle 1 =
            // (0, 1, 2): points 0 and 2 lie on the shared diagonal and are stored twice, points 1
            // and 3 once. Indices outside 0 to 3 are ignored.
            switch (index)
            {
                case 0:
                    triangles[0, 0] = imagePos;			
                    motorTriangles[0, 0] = motorPos;	                         
                    triangles[1, 0] = imagePos;         		
                    motorTriangles[1, 0] = motorPos;
                    break;
                case 1:
                    triangles[1, 1] = imagePos;
                    motorTriangles[1, 1] = motorPos;
                    break;
                case 2:
                    triangles[0, 1] = imagePos;
                    motorTriangles[0, 1] = motorPos;
                    triangles[1, 2] = imagePos;
                    motorTriangles[1, 2] = motorPos;
                    break;
                case 3:
                    triangles[0, 2] = imagePos;
                    motorTriangles[0, 2] = motorPos;
                    break;
            }
        }

        /// <summary>
        /// Method writes the points that define the triangles to files
        /// </summary>
        public void WriteTrianglesToFile()
        {
            // Writes the motor corners first, then the image corners; each write logs and returns
            // on its own failure, so one file can be updated while the other is not.
            DorviTro.Core.Diagnostics.Trace.WriteInfo("Writing ImageToMotorConversions to: {0}", savePath);

            //get current path to save new triangle mesh files
            string path = savePath; 

            this.WriteArrayToFile(path, MotorTrianglesFileName, ref motorTriangles);
            this.WriteArrayToFile(path, ImageTrianglesFileName, ref triangles);
        }

        /// <summary>
        /// Method load image to motor position triangles for primary location from file (the first time)
        /// </summary>
        public void LoadTrianglesFromFile()
        {
            // Uses savePath as the directory prefix for both triangle files.
            this.LoadTrianglesFromFile(savePath);
        }

        /// <summary>
        /// Method load image to motor position triangles for primary location from file (the first time)
        /// </summary>
        /// <param name="path">Path of data files</param>
        public void LoadTrianglesFromFile(string path)
        {
            // InitTriangleMeshes runs first so both arrays are [2, 3] and LoadArrayFromFile reads
            // six lines per file into them; alreadyCalibrated ends true only if both files load,
            // and a failure on the motor file skips the image file. After a failure the arrays
            // stay reset or partly filled.
            this.InitTriangleMeshes();
            bool loadedMotor = this.LoadArrayFromFile(path, MotorTrianglesFileName, ref motorTriangles);
            if (!loadedMotor)
            {
                this.alreadyCalibrated = false;
                DorviTro.Core.Diagnostics.Trace.Write(TraceTypes.Error, "Loading of image to motor calibration failed.");
                return;
            }
            bool loadedImage = this.LoadArrayFromFile(path, ImageTrianglesFileName, ref triangles);
            if (!loadedImage)
            {
                this.alreadyCalibrated = false;
                DorviTro.Core.Diagnostics.Trace.Write(TraceTypes.Error, "Loading of image to motor calibration failed.");
                return;
            }
            this.alreadyCalibrated = true;
            DorviTro.Core.Diagnostics.Trace.WriteInfo("Successfully loaded image to motor calibration files.");
        } 

        /// <summary>
        /// Method calculates the scale of picker on glass
        /// </summary>
        /// <returns></returns>
        public double CalculatePickerOnGlassScale()
        {
            // Returns 0 while no triangle calibration is loaded, before any array is touched.
            if (!this.alreadyCalibrated) return 0.0;

            // Distance in motor coordinates in y direction
            float distanceMotorY = Math.Abs(this.motorTriangles[0, 1].Y - this.motorTriangles[0, 2].Y);

            // Cool way of calculating distance in image coordinates: averaging two different distances between points
            CvPoint2D32f left = this.triangles[0, 1];
            CvPoint2D32f right = this.triangles[0, 2];
            double leftRightDistance = BaseFunctions.Distance(left, right);

            // Corners 0 and 1 of triangle 1, points 0 and 1 in the SetTriangleEntries2 layout,
            // give a second image distance that is averaged with the first.
            CvPoint2D32f lower = this.triangles[1, 0];
            CvPoint2D32f upper = this.triangles[1, 1];
            double lowerUpperDistance = BaseFunctions.Distance(lower, upper);

            // This is the plain average of the two distances.
            double distanceImageY = (leftRightDistance + lowerUpperDistance) * 0.5;

            // Motor units per image pixel; for example a motor distance of 610 over image
            // distances of 6.0 and 6.2 (mean 6.1) gives 100. Coinciding image corners make the
            // divisor 0 and the result infinite or NaN.
            return distanceMotorY / distanceImageY;
        }

        #endregion

        #region Auxiliary functions for data export

        /// <summary>
        /// Writes every element as one x,y line in [i, j] order with invariant culture, the format
        /// LoadArrayFromFile reads back. If the old file cannot be deleted or the new one cannot be
        /// opened, the exception is logged and nothing is written; the caller receives no result to
        /// check.
        /// </summary>
        private void WriteArrayToFile(string path, string filename, ref CvPoint2D32f[,] pointArray)
        {
            string filePath = path + filename;

            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception e)
                {
                    DorviTro.Core.Diagnostics.Trace.Write(e);
                    return;
                }
            }

            TextWriter writer;
            try
            {
                writer = new StreamWriter(filePath);
            }
            catch (Exception e)
            {
                DorviTro.Core.Diagnostics.Trace.Write(e);
                return;
            }

            // Line count follows the array shape, for example six lines for a [2, 3] mesh.
            int dimX = pointArray.GetLength(0);
            int dimY = pointArray.GetLength(1);

            for (int i = 0; i < dimX; i++)
            {
                for (int j = 0; j < dimY; j++)
                {
                    writer.Write(((double)pointArray[i, j].X).ToString(CultureInfo.InvariantCulture));
                    writer.Write(",");
                    writer.WriteLine(((double)pointArray[i, j].Y).ToString(CultureInfo.InvariantCulture));
                }
            }

            writer.Close();
        }

        /// <summary>
        /// Method loads a point array of size [,] = [2,3] from file filename
        /// </summary>
        /// <param name="path">directory path</param>
        /// <param name="filename">file name</param>
        /// <param name="pointArray">array that contains the points</param>
        /// <returns></returns>
        private bool LoadArrayFromFile(string path, string filename, ref CvPoint2D32f[,] pointArray)
        {
            // Fills the existing array in place, so it must already be allocated with the shape
            // that was written, because that shape sets how many lines are read. Returns false
            // only for a missing file, a failed open or a failed ReadLine.
            string filePath = path + filename;

            if (!File.Exists(filePath))
            {
                DorviTro.Core.Diagnostics.Trace.WriteError("Could not read file {0}: file does not exist", filePath);
                return false;
            }

            TextReader reader;
            try
            {
                reader = new StreamReader(filePath);
            }
            catch (Exception e)
            {
                DorviTro.Core.Diagnostics.Trace.Write(e); //exception occured
                return false;
            }

            int dimX = pointArray.GetLength(0);
            int dimY = pointArray.GetLength(1);

            for (int i = 0; i < dimX; i++)
            {
                for (int j = 0; j < dimY; j++)
                {
                    string line;
                    try
                    {
                        line = reader.ReadLine();
                    }
                    catch (Exception e)
                    {
                        DorviTro.Core.Diagnostics.Trace.Write(e);
                        return false;
                    }

                    string[] value = line.Split(',');

                    pointArray[i, j].X = (float)Convert.ToDouble(value[0], CultureInfo.InvariantCulture);
                    pointArray[i, j].Y = (float)Convert.ToDouble(value[1], CultureInfo.InvariantCulture);
                }
            }

            reader.Close();
            return true;
        }
        #endregion

        #region Barycentric calculation

        /// <summary>
        /// Calculates the barycentric coordinates with respect to all triangles that are saved in the database
        /// </summary>
        /// <param name="p">input point in image coordinates</param>
        /// <param name="lambda1">barycentric value 1 for this point</param>
        /// <param name="lambda2">barycentric value 2 for this point</param>
        /// <param name="lambda3">barycentric value 3 for this point</param>
        /// <returns>index of the triangle, positive</returns>
        private int CalculateBarycentricCoordinates(CvPoint2D32f p, out float lambda1, out float lambda2, out float lambda3)
        {
            // Tries triangles 0 to numberOfTriangles − 1 in order and returns the first whose
            // three weights all lie in [0, 1], that is, the first triangle containing the point.
            // Otherwise each triangle is scored by the summed magnitude of its negative weights,
            // and the lowest score below 0.8 wins; if none qualifies, all weights are set to -1
            // and -1 is returned.
            List<interpolationResult> data = new List<interpolationResult>();

            // Because the scan stops at the first hit, a point on an edge shared by two triangles
            // goes to the lower index.
            for (int i = 0; i < this.numberOfTriangles; i++)
            {
                float l1, l2, l3;

                CalculateBarycentricCoordinates(p, this.triangles[i, 0], this.triangles[i, 1], this.triangles[i, 2], out l1, out l2, out l3);

                // Lambdas should between 0 and 1
                if (CheckBarycentricCoordinates(l1, l2, l3))
                {
                    lambda1 = l1;
                    lambda2 = l2;
                    lambda3 = l3;

                    // Found perfect interpolation triangle so return index
                    return i;
                }

                interpolationResult candidate;
                candidate.triangleIndex = i;
                candidate.lambda1 = l1;
                candidate.lambda2 = l2;
                candidate.lambda3 = l3;

                data.Add(candidate);
            }

            // The lambdas seem to be too large, so try to find a triangle that minimizes the error measure
            const float maxError = 0.8f;

            // The weights sum to 1, so a weight above 1 forces another below 0; summing only the
            // negative parts therefore measures how far outside a triangle the point lies.
            // Example: (1.2, -0.3, 0.1) scores 0.3 and is accepted, while (1.9, -0.5, -0.4) scores
            // 0.9 and is not.
            float bestError = maxError;
            int bestIndex = -1;
            for (int j = 0; j < data.Count; j++)
            {
                float l1 = data[j].lambda1;
                float l2 = data[j].lambda2;
                float l3 = data[j].lambda3;

                float currentError = 0;

                if (l1 < 0) currentError += Math.Abs(l1);
                if (l2 < 0) currentError += Math.Abs(l2);
                if (l3 < 0) currentError += Math.Abs(l3);

                // Strict less-than keeps the earliest triangle on ties and rejects a score of
                // exactly 0.8.
                if (currentError < bestError)
                {
                    bestError = currentError;
                    bestIndex = j;
                }
            }

            if (bestIndex < 0)
            {
                // lambdas with error above threshold were always with greater error than threshold
                lambda1 = -1;
                lambda2 = -1;
                lambda3 = -1;

                DorviTro.Core.Diagnostics.Trace.WriteInfo("error in ImageToMotorConversion was above " + maxError);
                return -1;
            }

            lambda1 = data[bestIndex].lambda1;
            lambda2 = data[bestIndex].lambda2;
            lambda3 = data[bestIndex].lambda3;

            DorviTro.Core.Diagnostics.Trace.WriteInfo("ImageToMotorConversion bestError: " + bestError);
            return data[bestIndex].triangleIndex; // best error was so bad but no other value is available so take this one
        } //CalculateBarycentricCoordinates

        /// <summary>
        /// Calculates the barycentric coordinates based on the barycentric coordinates of the points t1, t2, t3
        /// Q := ((P - T3) * (T1 - T3) - (P - T1) * (T2 - T3)) / ((T3 - T1) * (T1 - T2))
        /// </summary>
        /// <param name="p">x coordinate of the point</param>
        /// <param name="t1">first triangle point</param>
        /// <param name="t2">second triangle point</param>
        /// <param name="t3">third triangle point</param>
        /// <param name="lambda1">barycentric coordinate 1</param>
        /// <param name="lambda2">barycentric coordinate 2</param>
        /// <param name="lambda3">barycentric coordinate 3</param>
        public static void CalculateBarycentricCoordinates(CvPoint2D32f p,
          CvPoint2D32f t1, CvPoint2D32f t2, CvPoint2D32f t3,
          out float lambda1, out float lambda2, out float lambda3)
        {
            // The divisor is twice the signed area of the triangle and is 0 for collinear or
            // coinciding corners, which makes the weights infinite or NaN. Example: t1 = (0,0), t2
            // = (10,0), t3 = (0,10), p = (2,3) gives divisor 100, lambda1 = 0.5, lambda2 = 0.2 and
            // lambda3 = 0.3, and 0.2 · (10,0) + 0.3 · (0,10) = (2,3).
            float divisor = (t2.Y - t3.Y) * (t1.X - t3.X) + (t3.X - t2.X) * (t1.Y - t3.Y);

            lambda1 = ((t2.Y - t3.Y) * (p.X - t3.X) + (t3.X - t2.X) * (p.Y - t3.Y)) / divisor;
            lambda2 = ((t3.Y - t1.Y) * (p.X - t3.X) + (t1.X - t3.X) * (p.Y - t3.Y)) / divisor;
            // Taken from the sum rule, so the three weights add up to 1 apart from float rounding.
            lambda3 = 1f - lambda1 - lambda2;
        } //CalculateBarycentricCoordinates

        /// <summary>
        /// Method interpolates the three x-values according to the barycentric values
        /// </summary>
        /// <param name="lambda1">barycentric value 1</param>
        /// <param name="lambda2">barycentric value 2</param>
        /// <param name="lambda3">barycentric value 3</param>
        /// <param name="x1">x-value 1</param>
        /// <param name="x2">x-value 2</param>
        /// <param name="x3">x-value 3</param>
        /// <returns>interpolated value of input values x1, x2, x3</returns>
        private static int InterpolateBarycentric(float lambda1, float lambda2, float lambda3, int x1, int x2, int x3)
        {
            // Weighted sum of the three corner values, rounded by Convert.ToInt32 to the nearest
            // integer with halves to even; weights 0.5, 0.2 and 0.3 on 1000, 2000 and 3000 give
            // 1800. A weight outside [0, 1] extrapolates beyond the corners.
            float interpolation = lambda1 * x1 + lambda2 * x2 + lambda3 * x3;
            return Convert.ToInt32(interpolation);
        } //InterpolateBarycentric

        /// <summary>
        /// Method checks if there are valid lambda values, ie. 0 <= lambdai <= 1 for i = 1, 2, 3
        /// </summary>
        /// <param name="lambda1">barycentric value 1</param>
        /// <param name="lambda2">barycentric value 2</param>
        /// <param name="lambda3">barycentric value 3</param>
        /// <returns>true, if lambda values are valid</returns>
        public static bool CheckBarycentricCoordinates(float lambda1, float lambda2, float lambda3)
        {
            // Any comparison with NaN is false, so NaN weights pass this check; OnExecute tests
            // for NaN separately.
            if ((lambda1 < 0) || (lambda1 > 1)) return false;
            if ((lambda2 < 0) || (lambda2 > 1)) return false;
            if ((lambda3 < 0) || (lambda3 > 1)) return false;

            return true;
        } //CheckBarycentricCoordinates

        /// <summary>
        /// Method checks if CvPoint2D32f p is invalid like I defined it:
        /// One Value is either nan
        /// or < 0
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private static bool IsValid(CvPoint2D32f p)
        {
            // Zero counts as valid; only NaN or a negative coordinate marks a point as missing,
            // which covers the (-1, -1) used for removed markers.
            if (float.IsNaN(p.X) || float.IsNaN(p.Y)) return false;
            if (p.X < 0 || p.Y < 0) return false;
            return true;
        }
        #endregion

        #region mandatory methods from Algorithm class

        /// <summary>
        /// Initialize the algorithm instance
        /// 
        /// Defined Inputs:
        /// - InputPoint = desired position on chip in pixels
        /// 
        /// Defined Outputs:
        /// - OutputMotorPosition = motor position of chip
        /// </summary>
        protected override void OnInitInstance()
        {
            //Add data items for the algorithm

            //Add inputs
            this.Inputs.Add(DataNames.InputPoint, new DataItem(typeof(CvPoint2D32f)));

            //Add outputs
            this.Outputs.Add(DataNames.OutputMotorPosition, new DataItem(typeof(CvPoint)));

            //Save parameter names
            this.algorithmParameters = this.parameters;
        }

        /// <summary>
        /// Method executes the chip localization
        /// </summary>
        protected override void OnExecute()
        {			
			// chip localisation real algorithm:
            float lambda1;
            float lambda2;
            float lambda3;
            // Relies on triangles and motorTriangles having been filled, for example by
            // LoadTrianglesFromFile; the returned index is a triangle row in both arrays, or -1.
            int triIndex = CalculateBarycentricCoordinates(this.InputPoint, out lambda1, out lambda2, out lambda3);

            DorviTro.Core.Diagnostics.Trace.WriteInfo("Image to motor conversion");
            DorviTro.Core.Diagnostics.Trace.WriteInfo("triangleIndex: " + triIndex);
            DorviTro.Core.Diagnostics.Trace.WriteInfo("lambda1: " + lambda1);
            DorviTro.Core.Diagnostics.Trace.WriteInfo("lambda2: " + lambda2);
            DorviTro.Core.Diagnostics.Trace.WriteInfo("lambda3: " + lambda3);

            // Stays (0, 0) and is published unchanged when the conversion fails.
            CvPoint outputPoint = new CvPoint(0, 0);

            // NaN weights come from a degenerate triangle and get through
            // CheckBarycentricCoordinates, so they are caught here together with the -1 index.
            if (triIndex < 0 || double.IsNaN(lambda1) || double.IsNaN(lambda2) || double.IsNaN(lambda3))
            {
                DorviTro.Core.Diagnostics.Trace.Write(TraceTypes.Error, "Image to motor conversion failed.");
                this.OutputMotorPosition = outputPoint;
                return;
            }

            // Motor corners are stored as floats and rounded to int before weighting, so any
            // fraction in them is lost before interpolation.
            outputPoint.X = InterpolateBarycentric(lambda1, lambda2, lambda3,
                                                    Convert.ToInt32(this.motorTriangles[triIndex, 0].X),
                                                    Convert.ToInt32(this.motorTriangles[triIndex, 1].X),
                                                    Convert.ToInt32(this.motorTriangles[triIndex, 2].X));

            outputPoint.Y = InterpolateBarycentric(lambda1, lambda2, lambda3,
                                                    Convert.ToInt32(this.motorTriangles[triIndex, 0].Y),
                                                    Convert.ToInt32(this.motorTriangles[triIndex, 1].Y),
                                                    Convert.ToInt32(this.motorTriangles[triIndex, 2].Y));

            this.OutputMotorPosition = outputPoint;
        }
        #endregion
    }
}
