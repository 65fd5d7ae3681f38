/*
 * Finds a target (board) template and a component template in two separate search images, using
 * two separately configured FindTemplateSubAlgorithm runs. It then combines their translations and
 * rotations with a stored offset read from the template folder, and reports where the component
 * sits relative to the board. OnExecute runs the board match first, then the component match
 * restricted to the fiducial ROI. After that it loads matchingOffset.xml, optionally copies the
 * template files into the test-image folder, and writes translation, rotation and the component
 * box to the outputs. The data accessors look up the keys that OnInitInstance registers. Settings
 * live in a nested dictionary-backed parameter class whose constructor sets the defaults.
 */
using System;
using System.Collections.Generic;
using OpenCvSharp;
using DorviTro.OpenCVRegionSharp;
using DorviTro.Algorithms;
using System.IO;

namespace HR600Algorithm
{
    /// <summary>
    /// Derives from Algorithm: OnInitInstance declares the typed input and output slots and the
    /// parameter object, and OnExecute fills the outputs through the private setters of the
    /// accessors below.
    /// </summary>
    public class MatchWithForeknowledgeSubAlgorithm : Algorithm
    {
        #region DataKeys


        /// <summary>
        /// Keys shared by OnInitInstance, which registers the slots, and the data accessors, which
        /// look them up; changing one string without the other breaks the lookup.
        /// </summary>
        public struct DataNames
        {
            public const string InputTemplatePath = "InputTemplatePath";
            public const string InputComponentSearchImage = "InputComponentSearchImage";
            public const string InputTargetSearchImage = "InputTargetSearchImage";
            public const string InputFiducialRoi = "InputFiducialRoi";
            public const string OutputTranslationX = "OutputTranslationX";
            public const string OutputTranslationY = "OutputTranslationY";
            public const string OutputRotation = "OutputRotation";
            public const string OutputComponentBox = "OutputComponentBox";
        }

        /// <summary>
        /// Keys into the parameter dictionary; each is added with a default in the parameters
        /// constructor, and most are read back by the typed property of the same name.
        /// </summary>
        public struct ParameterNames
        {
            public const string ComponentMatchingMethod = "ComponentMatchingMethod";
            public const string ComponentRotationTolerance = "ComponentRotationTolerance";
            public const string ComponentRotationToleranceStep = "ComponentRotationToleranceStep";
            public const string ComponentRoiGrowFactor = "ComponentRoiGrowFactor";
            public const string BoardMatchingMethod = "BoardMatchingMethod";
            public const string BoardRotationTolerance = "BoardRotationTolerance";
            public const string BoardRotationToleranceStep = "BoardRotationToleranceStep";
            public const string BoardRoiGrowFactor = "BoardRoiGrowFactor";
            public const string MeanSubSmoothingSize = "MeanSubSmoothingSize";
            public const string MeanSubInvertTarget = "MeanSubInvertTarget";
            public const string MeanSubInvertComp = "MeanSubInvertComp";
            public const string UseMultiThreading = "UseMultiThreading";
            public const string NumberOfThreadsLeftForOtherOperations = "NumberOfThreadsLeftForOtherOperations";
        }

        #endregion

        #region SubAlgorithmParameters

        public class MatchWithForeknowledgeSubAlgorithmParameters : AlgorithmParameters
        {
            #region ctor
            public MatchWithForeknowledgeSubAlgorithmParameters()
                : base()
            {
                // The literal types matter: the getters unbox with (int), (double) or (bool), and
                // unboxing needs the exact stored type, so storing 30 instead of 30D would make
                // ComponentRotationTolerance throw InvalidCastException.
                Parameters.Add(ParameterNames.ComponentMatchingMethod, 1);
                // By default the component search allows a rotation tolerance of 30 with a 0.5
                // step, three times the board tolerance of 10 set below.
                Parameters.Add(ParameterNames.ComponentRotationTolerance, 30D);
                Parameters.Add(ParameterNames.ComponentRotationToleranceStep, .5D);
                Parameters.Add(ParameterNames.ComponentRoiGrowFactor, 1.3D);

                Parameters.Add(ParameterNames.BoardMatchingMethod, 1);
                Parameters.Add(ParameterNames.BoardRotationTolerance, 10D);
                Parameters.Add(ParameterNames.BoardRotationToleranceStep, .5D);
                Parameters.Add(ParameterNames.BoardRoiGrowFactor, 1.3D);

                // Passed unchanged to both matches as MeanSubSmoothingSize; the two invert flags
                // that follow are stored as ints, not bools.
                Parameters.Add(ParameterNames.MeanSubSmoothingSize, 199);
                Parameters.Add(ParameterNames.MeanSubInvertTarget, 1);
                Parameters.Add(ParameterNames.MeanSubInvertComp, 0);

                // Both values are copied into the board and the component match in OnExecute.
                Parameters.Add(ParameterNames.UseMultiThreading, true);
                Parameters.Add(ParameterNames.NumberOfThreadsLeftForOtherOperations, 4);
            }
            #endregion

            #region Parameter
            /// <summary>
            /// Each property reads its dictionary entry with a cast and writes through the base
            /// UpdateParameter, so a setter always stores the same type the constructor stored and
            /// the getter's unbox keeps working.
            /// </summary>
            public int ComponentMatchingMethod
            {
                get
                {
                    return (int) Parameters[ParameterNames.ComponentMatchingMethod];
                }
                set
                {
                    UpdateParameter(ParameterNames.ComponentMatchingMethod, value);
                }
            }

            public double ComponentRotationTolerance
            {
                get
                {
                    return (double)Parameters[ParameterNames.ComponentRotationTolerance];
                }
                set
                {
                    UpdateParameter(ParameterNames.ComponentRotationTolerance, value);
                }
            }

            public double ComponentRotationToleranceStep
            {
                get
                {
                    return (double)Parameters[ParameterNames.ComponentRotationToleranceStep];
                }
                set
                {
                    UpdateParameter(ParameterNames.ComponentRotationToleranceStep, value);
                }
            }

            public double ComponentRoiGrowFactor
            {
                get
                {
                    return (double)Parameters[ParameterNames.ComponentRoiGrowFactor];
                }
                set
                {
                    UpdateParameter(ParameterNames.ComponentRoiGrowFactor, value);
                }
            }

            public int BoardMatchingMethod
            {
                get
                {
                    return (int) Parameters[ParameterNames.BoardMatchingMethod];
                }
                set
                {
                    UpdateParameter(ParameterNames.BoardMatchingMethod, value);
                }
            }

            public double BoardRotationTolerance
            {
                get
                {
                    return (double)Parameters[ParameterNames.BoardRotationTolerance];
                }
                set
                {
                    UpdateParameter(ParameterNames.BoardRotationTolerance, value);
                }
            }

            public double BoardRotationToleranceStep
            {
                get
                {
                    return (double)Parameters[ParameterNames.BoardRotationToleranceStep];
                }
                set
                {
                    UpdateParameter(ParameterNames.BoardRotationToleranceStep, value);
                }
            }

            public double BoardRoiGrowFactor
            {
                get
                {
                    return (double)Parameters[ParameterNames.BoardRoiGrowFactor];
                }
                set
                {
                    UpdateParameter(ParameterNames.BoardRoiGrowFactor, value);
                }
            }

            public int MeanSubSmoothingSize
            {
                get
                {
                    return (int)Parameters[ParameterNames.MeanSubSmoothingSize];
                }
                set
                {
                    UpdateParameter(ParameterNames.MeanSubSmoothingSize, value);
                }
            }

            /// <summary>
            /// Fed to the board match as MeanSubInvert; the component match in OnExecute is given a
            /// fixed 0 instead.
            /// </summary>
            public int MeanSubInvertTarget
            {
                get
                {
                    return (int)Parameters[ParameterNames.MeanSubInvertTarget];
                }
                set
                {
                    UpdateParameter(ParameterNames.MeanSubInvertTarget, value);
                }
            }

            public bool UseMultiThreading
            {
                get
                {
                    return (bool)Parameters[ParameterNames.UseMultiThreading];
                }
                set
                {
                    UpdateParameter(ParameterNames.UseMultiThreading, value);
                }
            }

            public int NumberOfThreadsLeftForOtherOperations
            {
                get
                {
                    return (int)Parameters[ParameterNames.NumberOfThreadsLeftForOtherOperations];
                }
                set
                {
                    UpdateParameter(ParameterNames.NumberOfThreadsLeftForOtherOperations, value);
                }
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// Appended to InputTemplatePath in OnExecute to load the offset, and to the save folder
        /// when test images are written.
        /// </summary>
        public static readonly string MatchingOffsetParametersFilename = "matchingOffset.xml";

        /// <summary>
        /// Created with the defaults above; OnInitInstance hands this same object to the base
        /// class, so changes through Parameters reach both.
        /// </summary>
        private MatchWithForeknowledgeSubAlgorithmParameters parameters = new MatchWithForeknowledgeSubAlgorithmParameters();
        /// <summary>
        /// Returns true only when the path is not blank, names an existing directory, and that
        /// directory holds the offset file; the first failing check returns false.
        /// </summary>
        public static bool CheckInputPath(string path)
        {
            if (String.IsNullOrWhiteSpace(path))
                return false;
            if (!Directory.Exists(path))
                return false;
            // Uses the filename constant of MatchWithForeknowledgeAlgorithm, not the one declared
            // in this class, joined with a backslash.
            if (!File.Exists(path + @"\" + MatchWithForeknowledgeAlgorithm.MatchingOffsetParametersFilename))
                return false;

            return true;
        }

        public MatchWithForeknowledgeSubAlgorithmParameters Parameters
        {
            get
            {
                return parameters;
            }
        }

        private string testImagePath; // image path of matching component and target

        /// <summary>
        /// Used as a raw prefix: OnExecute appends subpaths with no separator, so "out\" gives
        /// "out\MatchTemplate/matchTarget", while "out" gives "outMatchTemplate/matchTarget"; null
        /// leaves just the suffix, since C# concatenation treats null as empty.
        /// </summary>
        public string TestImagePath
        {
            get { return testImagePath; }
            set { testImagePath = value; }
        }

        /// <summary>
        /// Defaults to true, so OnExecute copies the template files unless a caller turns it off.
        /// </summary>
        private bool saveTestImages = true;

        public bool SaveTestImages   // save test images, should not be used during production.
        {
            get { return saveTestImages; }
            set { saveTestImages = value; }
        }

        #region DataAccessors

        /// <summary>
        /// Folder of template files; OnExecute joins it with a backslash to load matchingOffset.xml
        /// and, when saving, the png and xml templates, and passes it to both matches.
        /// </summary>
        public string InputTemplatePath
        {
            get
            {
                return (string)Data.Inputs[DataNames.InputTemplatePath].Item;
            }
            set
            {
                Data.Inputs[DataNames.InputTemplatePath].Item = value;
            }
        }

        /// <summary>
        /// Both image accessors use as, so an item of another type reads back as null instead of
        /// throwing.
        /// </summary>
        public IplImage InputComponentSearchImage
        {
            get
            {
                return Data.Inputs[DataNames.InputComponentSearchImage].Item as IplImage;
            }
            set
            {
                Data.Inputs[DataNames.InputComponentSearchImage].Item = value;
            }
        }

        public IplImage InputTargetSearchImage
        {
            get
            {
                return Data.Inputs[DataNames.InputTargetSearchImage].Item as IplImage;
            }
            set
            {
                Data.Inputs[DataNames.InputTargetSearchImage].Item = value;
            }
        }

        /// <summary>
        /// Unboxed with a direct cast, so the slot must hold a CvRect; a null item makes the unbox
        /// throw NullReferenceException.
        /// </summary>
        public CvRect InputFiducialRoi
        {
            get
            {
                return (CvRect)Data.Inputs[DataNames.InputFiducialRoi].Item;
            }

            set
            {
                Data.Inputs[DataNames.InputFiducialRoi].Item = value;
            }
        }

        /// <summary>
        /// Outputs have private setters and are written only in the last block of OnExecute; the
        /// float casts need the stored value to be a float.
        /// </summary>
        public float OutputTranslationX
        {
            get
            {
                return (float)Data.Outputs[DataNames.OutputTranslationX].Item;
            }
            private set
            {
                Data.Outputs[DataNames.OutputTranslationX].Item = value;
            }
        }

        public float OutputTranslationY
        {
            get
            {
                return (float)Data.Outputs[DataNames.OutputTranslationY].Item;
            }
            private set
            {
                Data.Outputs[DataNames.OutputTranslationY].Item = value;
            }
        }

        public float OutputRotation
        {
            get
            {
                return (float)Data.Outputs[DataNames.OutputRotation].Item;
            }
            private set
            {
                Data.Outputs[DataNames.OutputRotation].Item = value;
            }
        }

        /// <summary>
        /// Holds the box found by the component match, passed through unchanged.
        /// </summary>
        public CvBox2D OutputComponentBox
        {
            get
            {
                return (CvBox2D)Data.Outputs[DataNames.OutputComponentBox].Item;
            }
            private set
            {
                Data.Outputs[DataNames.OutputComponentBox].Item = value;
            }
        }
        #endregion

        /// <summary>
        /// Registers each input and output slot with its expected type, then points the base
        /// algorithmParameters at this instance's parameters object.
        /// </summary>
        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputTemplatePath, new DataItem(typeof(string)));
            Inputs.Add(DataNames.InputComponentSearchImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputTargetSearchImage, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputFiducialRoi, new DataItem(typeof(CvRect)));

            Outputs.Add(DataNames.OutputTranslationX, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputTranslationY, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputRotation, new DataItem(typeof(float)));
            Outputs.Add(DataNames.OutputComponentBox, new DataItem(typeof(CvBox2D)));

            algorithmParameters = parameters;
        }

        /// <summary>
        /// Builds a 0/255 mask: thresholds the image to a region between min and max, splits it
        /// with Connection(0), and paints only the large pieces. The caller receives a new image.
        /// </summary>
        public IplImage SegmentImage(IplImage image, int min, int max, int minArea)
        {
            // Single channel at the source depth, cleared to 0 so that pixels outside every kept
            // region stay 0.
            IplImage segImg = new IplImage(image.Size, image.Depth, 1);
            segImg.Set(0);
            OcvRegionSharp region = OcvRegionSharp.Treshold(image, min, max);

            List<OcvRegionSharp> regions = region.Connection(0);

            // Only pieces with area strictly above minArea are painted 255; with minArea 50 a
            // piece of exactly 50 pixels is dropped, and nothing is drawn when minArea is at least
            // the largest area.
            for (int i = 0; i < regions.Count; i++)
            {
                if (regions[i].Area() > minArea)
                    regions[i].Draw(segImg, (byte)255);
            }

            return segImg;
        }

        /// <summary>
        /// Order matters: both matches must finish and the offset must be loaded before the output
        /// block adds their results, and the save block only copies files, so it does not affect
        /// the outputs.
        /// </summary>
        protected override void OnExecute()
        {
            //////////////////////////////////////////////////////////////////////////
            /// find board, component
            //////////////////////////////////////////////////////////////////////////
            #region find board, component
            // create new instances
            FindTemplateSubAlgorithm boardMatch = new FindTemplateSubAlgorithm();
            // set the parameters
            boardMatch.Parameters.MatchingMethod = parameters.BoardMatchingMethod;
            // Board settings come from the Board* parameters and the shared threading and
            // smoothing values; MeanSubInvert takes MeanSubInvertTarget.
            boardMatch.Parameters.RotationTolerance = parameters.BoardRotationTolerance;
            boardMatch.Parameters.RotationToleranceStep = parameters.BoardRotationToleranceStep;
            boardMatch.Parameters.RoiGrowFactor = parameters.BoardRoiGrowFactor;
            boardMatch.Parameters.UseMultiThreading = parameters.UseMultiThreading;
            boardMatch.Parameters.NumberOfThreadsLeftForOtherOperations = parameters.NumberOfThreadsLeftForOtherOperations;
            boardMatch.Parameters.MeanSubInvert = parameters.MeanSubInvertTarget;
            boardMatch.Parameters.MeanSubSmoothingSize = parameters.MeanSubSmoothingSize;
            boardMatch.SaveTestImages = SaveTestImages;
            // Test images of the board match go below TestImagePath; see TestImagePath for how the
            // prefix joins.
            boardMatch.TestImagePath = TestImagePath + "MatchTemplate/matchTarget";
            boardMatch.InputTemplateType = TemplateType.Target;

            // set specific
            boardMatch.InputTemplatePath = InputTemplatePath;
            // The board match searches the whole target image; unlike the component match it gets
            // no InputRoi.
            boardMatch.InputSearchImage = InputTargetSearchImage;
            boardMatch.Execute();

            // Encodes the board's translation and its rotation about the centre of the box the
            // match returned.
            CvMat matrixBoard = BaseFunctions.GetTranslationRotationMatrix(boardMatch.OutputTranslationX, boardMatch.OutputTranslationY, boardMatch.OutputBox.Center, boardMatch.OutputRotation);

            FindTemplateSubAlgorithm compMatch = new FindTemplateSubAlgorithm();
            compMatch.Parameters.MatchingMethod = parameters.ComponentMatchingMethod;
            compMatch.Parameters.RotationTolerance = parameters.ComponentRotationTolerance;
            compMatch.Parameters.RotationToleranceStep = parameters.ComponentRotationToleranceStep;
            compMatch.Parameters.RoiGrowFactor = parameters.ComponentRoiGrowFactor;
            compMatch.Parameters.UseMultiThreading = parameters.UseMultiThreading;
            compMatch.Parameters.NumberOfThreadsLeftForOtherOperations = parameters.NumberOfThreadsLeftForOtherOperations;
            // The component match always runs with MeanSubInvert 0, whatever MeanSubInvertComp
            // holds.
            compMatch.Parameters.MeanSubInvert = 0;
            compMatch.Parameters.MeanSubSmoothingSize = parameters.MeanSubSmoothingSize;
            compMatch.SaveTestImages = SaveTestImages;

            compMatch.TestImagePath = TestImagePath + "MatchTemplate/matchComp";
            compMatch.InputTemplateType = TemplateType.Component;

            compMatch.InputTemplatePath = InputTemplatePath;
            compMatch.InputSearchImage = InputComponentSearchImage;
            // Limits the component search to the fiducial rectangle given as input.
            compMatch.InputRoi = InputFiducialRoi;
            compMatch.Execute();

            // Same construction as the board matrix, from the component match's translation,
            // rotation and box centre.
            CvMat matrixCompsBox = BaseFunctions.GetTranslationRotationMatrix(compMatch.OutputTranslationX, compMatch.OutputTranslationY, compMatch.OutputBox.Center, compMatch.OutputRotation);
            #endregion

            /// Save images
            #region save test images and copy offset

            MatchingOffsetParameters offset = new MatchingOffsetParameters();
            // Loaded whether or not test images are saved, because its translation and angle feed
            // the outputs below.
            offset.Load(InputTemplatePath + @"\" + MatchingOffsetParametersFilename);

            // Built from the field, so it carries the same separator rule as TestImagePath.
            string savePath = testImagePath + "MatchingTemplates\\";
            if (saveTestImages)
            {
                // Creates the folder when it is absent and leaves an existing one as it is.
                Directory.CreateDirectory(savePath);

                // Each template image is loaded from InputTemplatePath and saved again under
                // savePath with the same file name.
                IplImage componentImage = new IplImage(InputTemplatePath + @"\componentOrig.png");
                componentImage.SaveImage(savePath + "componentOrig.png");
                IplImage templateImage = new IplImage(InputTemplatePath + @"\componentTemplate.png");
                templateImage.SaveImage(savePath + "componentTemplate.png");
                IplImage fidImage = new IplImage(InputTemplatePath + @"\targetTemplate.png");
                fidImage.SaveImage(savePath + "targetTemplate.png");

                // The offset is written back as loaded, next to the copied images.
                offset.Save(savePath + MatchingOffsetParametersFilename);

                // The component and target xml parameter files are copied the same way, by loading
                // and saving.
                TemplateParameters compParam = new TemplateParameters();
                compParam.Load(InputTemplatePath + @"\componentTemplate.xml");
                compParam.Save(savePath + "componentTemplate.xml");

                TemplateParameters boardParam = new TemplateParameters();
                boardParam.Load(InputTemplatePath + @"\targetTemplate.xml");
                boardParam.Save(savePath + "targetTemplate.xml");
            }
            #endregion

            /// Calculate complete transformation
            #region calculate complete Matrix .net

            CvMat matrixCompTemplatBox = BaseFunctions.GetTranslationRotationMatrix((float)offset.TranslationX, (float)offset.TranslationY, new CvPoint2D32f(offset.RotationCenterX, offset.RotationCenterY), (float)offset.RotationAngle);

            CvMat end = new CvMat(matrixCompsBox.Rows, matrixCompsBox.Cols, MatrixType.F32C1);
            CvMat end1 = new CvMat(matrixCompsBox.Rows, matrixCompsBox.Cols, MatrixType.F32C1);
            CvMat end2 = new CvMat(matrixCompsBox.Rows, matrixCompsBox.Cols, MatrixType.F32C1);

            // complete matrix between target and component
            Cv.MatMul(matrixBoard, matrixCompTemplatBox, end);
            matrixCompsBox.Inv(end1);
            Cv.MatMul(end, end1, end2);

            #endregion

            /// Write results to output
            #region write output
            OutputTranslationX = -compMatch.OutputTranslationX + (float)offset.TranslationX + boardMatch.OutputTranslationX;
            // Same sum as for X: the component shift is subtracted, and the stored offset and the
            // board shift are added; with component 5, offset 2 and board 3 the result is 0.
            OutputTranslationY = -compMatch.OutputTranslationY + (float)offset.TranslationY + boardMatch.OutputTranslationY;
            // Angles combine the same way; component 12, offset -2 and board 4 give -12 - 2 + 4 =
            // -10.
            OutputRotation = -compMatch.OutputRotation + (float)offset.RotationAngle + boardMatch.OutputRotation;
            // The component box is reported as found in the component search image, without the
            // board or offset correction.
            OutputComponentBox = compMatch.OutputBox;
            #endregion
        }

        /// <summary>
        /// Reads translation tx, ty and the first column a00, a10 of the matrix, then adds how far
        /// the rotation centre moves under that column pair.
        /// </summary>
        private CvPoint2D32f GetFinalTranslation(CvMat completeMatrix, CvPoint2D32f rotationCenter)
        {
            float tx = (float)completeMatrix.GetReal2D(0, 2);
            float ty = (float)completeMatrix.GetReal2D(1, 2);
            float a00 = (float)completeMatrix.GetReal2D(0, 0);
            float a10 = (float)completeMatrix.GetReal2D(1, 0);

            // Example: tx and ty 0, a00 0, a10 1 and centre (10, 0) give rotTx = 0 + 0 - 0 - 10 =
            // -10 and rotTy = 0 + 10 + 0 - 0 = 10; with a00 1 and a10 0 the centre terms cancel
            // and tx, ty come back unchanged.
            float rotTx = tx + rotationCenter.X * a00 - rotationCenter.Y * a10 - rotationCenter.X;
            float rotTy = ty + rotationCenter.X * a10 + rotationCenter.Y * a00 - rotationCenter.Y;

            return new CvPoint2D32f(rotTx, rotTy);
        }

        /// <summary>
        /// Takes the arcsine of element (1, 0), scales it by BaseFunctions.RAD2DEG and flips the
        /// sign.
        /// </summary>
        private float GetAngleFromMatrix(CvMat mat)
        {
            // Asin only covers -90 to 90 degrees, so a larger angle folds back into that range,
            // and an element outside -1 to 1 yields NaN; an element of 0.5 gives 30, which the
            // method returns as -30.
            float rotAngle = (float)(Math.Asin(mat.GetReal2D(1, 0)) * BaseFunctions.RAD2DEG);
            return (-rotAngle);
        }

    }//class
}//namespace
