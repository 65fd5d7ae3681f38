/*
 * Measures how far a component has moved and turned relative to a board by running two template
 * searches and comparing the result with an offset stored beside the templates. Callers set the
 * template folder, the two search images and the fiducial region through the input properties,
 * then execute. OnExecute finds the board in the target image and the component inside the
 * fiducial region of the component image, turns each find into a matrix, and combines both with
 * the stored offset. The result is written to the output properties as an X/Y translation, an
 * angle in degrees and the component's found box. Settings for the two searches live in a nested
 * parameter class and are copied onto each search before it runs.
 */
using System;
using System.IO;
using DorviTro.Algorithms;
using OpenCvSharp;

namespace HR600Algorithm
{
    public class MatchWithForeknowledgeAlgorithm : DorviTro.Algorithms.Algorithm
    {
        /// <summary>
        /// One instance per algorithm object; OnInitInstance hands this same object to the base
        /// class, and OnExecute reads the board and component settings from it.
        /// </summary>
        MatchWithForeknowledgeAlgorithmParameters parameters = new MatchWithForeknowledgeAlgorithmParameters();

        /// <summary>
        /// Joined onto InputTemplatePath with a literal backslash both in CheckInputPath and when
        /// OnExecute loads the offset, so the two places must stay in step.
        /// </summary>
        public static readonly string MatchingOffsetParametersFilename = "matchingOffset.xml";

        /// <summary>
        /// Keys into the base Parameters dictionary, shared by the constructor defaults and the
        /// typed properties below.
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
            public const string UseMultiThreading = "UseMultiThreading";
            public const string NumberOfThreadsLeftForOtherOperations = "NumberOfThreadsLeftForOtherOperations";
        } //end ParameterNames


        /// <summary>
        /// Keys for the input and output data slots registered in OnInitInstance and read by the
        /// properties of the same names.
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
        } //end DataNames


        /// <summary>
        /// Typed view over the base Parameters dictionary: the Component settings drive the
        /// fiducial search, the Board settings drive the board search, and the two threading
        /// settings are given to both.
        /// </summary>
        public class MatchWithForeknowledgeAlgorithmParameters : AlgorithmParameters
        {
            public MatchWithForeknowledgeAlgorithmParameters()
            {
                // Values are stored boxed and each getter unboxes with an exact cast, so every
                // default must be stored as the very type its property returns; 30 is cast to
                // double because a boxed int read back as double throws InvalidCastException.
                this.Parameters.Add(ParameterNames.ComponentMatchingMethod, (int)MatchTemplateMethod.CCorrNormed);
                this.Parameters.Add(ParameterNames.ComponentRotationTolerance, (double)30);
                // 0.5f widens to exactly 0.5, so the float literal does not change the stored
                // value.
                this.Parameters.Add(ParameterNames.ComponentRotationToleranceStep, (double)0.5f);
                this.Parameters.Add(ParameterNames.ComponentRoiGrowFactor, 1.3);
                this.Parameters.Add(ParameterNames.BoardMatchingMethod, (int)MatchTemplateMethod.CCoeffNormed);
                this.Parameters.Add(ParameterNames.BoardRotationTolerance, (double)30);
                this.Parameters.Add(ParameterNames.BoardRotationToleranceStep, (double)0.5f);
                this.Parameters.Add(ParameterNames.BoardRoiGrowFactor, 1.3);
                this.Parameters.Add(ParameterNames.UseMultiThreading, true);
                this.Parameters.Add(ParameterNames.NumberOfThreadsLeftForOtherOperations, 1);
            }

            /// <summary>
            /// Unboxes to int, so a value stored under this key as any other type makes this get
            /// throw; the other typed getters below follow the same rule for their own types.
            /// </summary>
            public int ComponentMatchingMethod
            {
                get
                {
                    return (int)this.Parameters[ParameterNames.ComponentMatchingMethod];
                }
                set
                {
                    this.UpdateParameter(ParameterNames.ComponentMatchingMethod, value);
                }
            }

            public double ComponentRotationTolerance
            {
                get
                {
                    return (double)this.Parameters[ParameterNames.ComponentRotationTolerance];
                }
                set
                {
                    this.UpdateParameter(ParameterNames.ComponentRotationTolerance, value);
                }
            }

            public double ComponentRotationToleranceStep
            {
                get
                {
                    return (double)this.Parameters[ParameterNames.ComponentRotationToleranceStep];
                }
                set
                {
                    this.UpdateParameter(ParameterNames.ComponentRotationToleranceStep, value);
                }
            }

            public double ComponentRoiGrowFactor
            {
                get
                {
                    return (double)this.Parameters[ParameterNames.ComponentRoiGrowFactor];
                }
                set
                {
                    this.UpdateParameter(ParameterNames.ComponentRoiGrowFactor, value);
                }
            }

            public int BoardMatchingMethod
            {
                get
                {
                    return (int)this.Parameters[ParameterNames.BoardMatchingMethod];
                }
                set
                {
                    this.UpdateParameter(ParameterNames.BoardMatchingMethod, value);
                }
            }

            public double BoardRotationTolerance
            {
                get
                {
                    return (double)this.Parameters[ParameterNames.BoardRotationTolerance];
                }
                set
                {
                    this.UpdateParameter(ParameterNames.BoardRotationTolerance, value);
                }
            }

            public double BoardRotationToleranceStep
            {
                get
                {
                    return (double)this.Parameters[ParameterNames.BoardRotationToleranceStep];
                }
                set
                {
                    this.UpdateParameter(ParameterNames.BoardRotationToleranceStep, value);
                }
            }

            public double BoardRoiGrowFactor
            {
                get
                {
                    return (double)this.Parameters[ParameterNames.BoardRoiGrowFactor];
                }
                set
                {
                    this.UpdateParameter(ParameterNames.BoardRoiGrowFactor, value);
                }
            }

            public bool UseMultiThreading
            {
                get
                {
                    return (bool)this.Parameters[ParameterNames.UseMultiThreading];
                }
                set
                {
                    this.UpdateParameter(ParameterNames.UseMultiThreading, value);
                }
            }

            public int NumberOfThreadsLeftForOtherOperations
            {
                get
                {
                    return (int)this.Parameters[ParameterNames.NumberOfThreadsLeftForOtherOperations];
                }
                set
                {
                    this.UpdateParameter(ParameterNames.NumberOfThreadsLeftForOtherOperations, value);
                }
            }

        }
        /// <summary>
        /// Returns the same instance OnExecute reads, so changes made through it before Execute
        /// apply to that run.
        /// </summary>
        public MatchWithForeknowledgeAlgorithmParameters Parameters
        {
            get { return (this.parameters); }
        }

        /// <summary>
        /// Folder holding the templates and the offset file; both searches receive it, and
        /// OnExecute joins it with the offset file name.
        /// </summary>
        public String InputTemplatePath
        {
            get { return ((String)this.Data.Inputs[DataNames.InputTemplatePath].Item); }
            set { this.Data.Inputs[DataNames.InputTemplatePath].Item = value; }
        }

        /// <summary>
        /// Searched for the component, only within InputFiducialRoi.
        /// </summary>
        public IplImage InputComponentSearchImage
        {
            get { return (this.Data.Inputs[DataNames.InputComponentSearchImage].Item as IplImage); }
            set { this.Data.Inputs[DataNames.InputComponentSearchImage].Item = value; }
        }

        /// <summary>
        /// Searched for the board over the whole image, since the board search gets no ROI.
        /// </summary>
        public IplImage InputTargetSearchImage
        {
            get { return (this.Data.Inputs[DataNames.InputTargetSearchImage].Item as IplImage); }
            set { this.Data.Inputs[DataNames.InputTargetSearchImage].Item = value; }
        }

        /// <summary>
        /// The getter unboxes, so the slot must hold a CvRect before it is read.
        /// </summary>
        public CvRect InputFiducialRoi
        {
            get { return ((CvRect)this.Data.Inputs[DataNames.InputFiducialRoi].Item); }
            set { this.Data.Inputs[DataNames.InputFiducialRoi].Item = value; }
        }

        /// <summary>
        /// Outputs have private setters; only OnExecute writes them, after both searches and the
        /// matrix math are done.
        /// </summary>
        public float OutputTranslationX
        {
            get { return ((float)this.Data.Outputs[DataNames.OutputTranslationX].Item); }
            private set { this.Data.Outputs[DataNames.OutputTranslationX].Item = value; }
        }

        public float OutputTranslationY
        {
            get { return ((float)this.Data.Outputs[DataNames.OutputTranslationY].Item); }
            private set { this.Data.Outputs[DataNames.OutputTranslationY].Item = value; }
        }

        public float OutputRotation
        {
            get { return ((float)this.Data.Outputs[DataNames.OutputRotation].Item); }
            private set { this.Data.Outputs[DataNames.OutputRotation].Item = value; }
        }

        /// <summary>
        /// The component search's found box, passed through unchanged.
        /// </summary>
        public CvBox2D OutputComponentBox
        {
            get { return ((CvBox2D)this.Data.Outputs[DataNames.OutputComponentBox].Item); }
            private set { this.Data.Outputs[DataNames.OutputComponentBox].Item = value; }
        }

        /// <summary>
        /// Returns true only when the path is non-blank, names an existing directory, and that
        /// directory holds the offset file; an existing folder without that file yields false.
        /// </summary>
        public static bool CheckInputPath(String path)
        {
            if (String.IsNullOrWhiteSpace(path) == true)
                return (false);

            if (Directory.Exists(path) == false)
                return (false);

            if(File.Exists(path + "\\" + MatchingOffsetParametersFilename) == false)
                return (false);

            return (true);
        }//end CheckInputPath

        /// <summary>
        /// Registers the four inputs and four outputs with their types; the input and output
        /// properties index these slots by the same names.
        /// </summary>
        protected override void OnInitInstance()
        {
            this.Inputs.Add(DataNames.InputTemplatePath, new DataItem(typeof(string)));
            this.Inputs.Add(DataNames.InputComponentSearchImage, new DataItem(typeof(IplImage)));
            this.Inputs.Add(DataNames.InputTargetSearchImage, new DataItem(typeof(IplImage)));
            this.Inputs.Add(DataNames.InputFiducialRoi, new DataItem(typeof(CvRect)));

            this.Outputs.Add(DataNames.OutputTranslationX, new DataItem(typeof(float)));
            this.Outputs.Add(DataNames.OutputTranslationY, new DataItem(typeof(float)));
            this.Outputs.Add(DataNames.OutputRotation, new DataItem(typeof(float)));
            this.Outputs.Add(DataNames.OutputComponentBox, new DataItem(typeof(CvBox2D)));


            // Gives the base class the same parameters object the typed properties wrap, so both
            // see one set of values.
            this.algorithmParameters = this.parameters;
        }//end OnInitInstance

        /// <summary>
        /// Outputs are assigned only in the last four lines, so an exception from either search,
        /// the file load or the matrix math leaves them as they were.
        /// </summary>
        protected override void OnExecute()
        {
            // Both images are checked before any search is built, so a missing image fails before
            // any template work starts.
            IplImage targetSearchImage = this.InputTargetSearchImage;
            if(targetSearchImage == null)
                throw new ArgumentNullException("Cannot execute MatchWithForeknowledgeAlgorithm:: Input Target Search Image is null");

            IplImage componentSearchImage = this.InputComponentSearchImage;
            if (componentSearchImage == null)
                throw new ArgumentNullException("Cannot execute MatchWithForeknowledgeAlgorithm:: Input Component Search Image is null");

            // Board search: the whole target image, Target template type and the Board settings.
            FindTemplateAlgorithm boardFind = new FindTemplateAlgorithm();

            boardFind.Parameters.MatchingMethod = this.parameters.BoardMatchingMethod;
            boardFind.Parameters.RotationTolerance = this.parameters.BoardRotationTolerance;
            boardFind.Parameters.RotationToleranceStep = this.parameters.BoardRotationToleranceStep;
            boardFind.Parameters.RoiGrowFactor = this.parameters.BoardRoiGrowFactor;
            boardFind.Parameters.UseMultiThreading = this.parameters.UseMultiThreading;
            boardFind.Parameters.NumberOfThreadsLeftForOtherOperations = this.parameters.NumberOfThreadsLeftForOtherOperations;

            boardFind.InputTemplateType = TemplateType.Target;
            boardFind.InputTemplatePath = this.InputTemplatePath;
            boardFind.InputSearchImage = this.InputTargetSearchImage;

            // Its translation, box center and rotation feed the board matrix built next.
            boardFind.Execute();

            // X, Y and angle of the board
            CvMat boardMat = BaseFunctions.GetTranslationRotationMatrix(boardFind.OutputTranslationX, boardFind.OutputTranslationY, boardFind.OutputBox.Center, boardFind.OutputRotation);

            
            // Component search: same template folder, Component template type and Component
            // settings, limited to the fiducial region.
            FindTemplateAlgorithm fiducialFind = new FindTemplateAlgorithm();

            fiducialFind.Parameters.MatchingMethod = this.parameters.ComponentMatchingMethod;
            fiducialFind.Parameters.RotationTolerance = this.parameters.ComponentRotationTolerance;
            fiducialFind.Parameters.RotationToleranceStep = this.parameters.ComponentRotationToleranceStep;
            fiducialFind.Parameters.RoiGrowFactor = this.parameters.ComponentRoiGrowFactor;
            fiducialFind.Parameters.UseMultiThreading = this.parameters.UseMultiThreading;
            fiducialFind.Parameters.NumberOfThreadsLeftForOtherOperations = this.parameters.NumberOfThreadsLeftForOtherOperations;

            fiducialFind.InputTemplateType = TemplateType.Component;
            fiducialFind.InputTemplatePath = this.InputTemplatePath;
            fiducialFind.InputSearchImage = this.InputComponentSearchImage;
            fiducialFind.InputRoi = this.InputFiducialRoi;

            // The found box center is the rotation center of the component matrix and later the
            // point whose shift is reported.
            fiducialFind.Execute();

            // X, Y and angle of the component
            CvMat componentMat = BaseFunctions.GetTranslationRotationMatrix(fiducialFind.OutputTranslationX, fiducialFind.OutputTranslationY, fiducialFind.OutputBox.Center, fiducialFind.OutputRotation);

            // Relative offset between the component and the board computed at alignment
            MatchingOffsetParameters offsetParameters = new MatchingOffsetParameters();
            // Loads the board-to-component offset saved with the templates; this is the file
            // CheckInputPath tests for.
            offsetParameters.Load(this.InputTemplatePath + "\\" + MatchingOffsetParametersFilename);
            // Builds the stored offset as a matrix the same way the found poses are built, around
            // its own saved rotation center, so the three can be multiplied.
            CvMat alignmentRelativeOffsetMat = BaseFunctions.GetTranslationRotationMatrix((float)offsetParameters.TranslationX, (float)offsetParameters.TranslationY, new CvPoint2D32f(offsetParameters.RotationCenterX, offsetParameters.RotationCenterY), (float)offsetParameters.RotationAngle);

            // Math transformations to get final translation and angle
            CvMat boardCompComposition = new CvMat(componentMat.Rows, componentMat.Cols, MatrixType.F32C1);
            // All result matrices take the component matrix's size and single-channel float type;
            // Inv needs a square matrix and MatMul needs matching sizes.
            CvMat componentInverse = new CvMat(componentMat.Rows, componentMat.Cols, MatrixType.F32C1);
            CvMat finalMat = new CvMat(componentMat.Rows, componentMat.Cols, MatrixType.F32C1);

            // finalMat = board x offset x inverse(component), in that order because matrix
            // products don't commute. Board times offset is where the component should sit;
            // multiplying by the inverse of where it was found leaves the gap between the two. If
            // the component was found exactly at board x offset, finalMat is the identity and the
            // outputs are zero translation and zero angle.
            Cv.MatMul(boardMat, alignmentRelativeOffsetMat, boardCompComposition);
            componentMat.Inv(componentInverse);
            Cv.MatMul(boardCompComposition, componentInverse, finalMat);

            // The found component center is the point whose movement under finalMat becomes the
            // output translation.
            CvPoint2D32f compRot = new CvPoint2D32f(fiducialFind.OutputBox.Center.X, fiducialFind.OutputBox.Center.Y);
            CvPoint2D32f finalTranslation = this.GetFinalTranslation(finalMat, compRot);

            this.OutputTranslationX = finalTranslation.X;
            this.OutputTranslationY = finalTranslation.Y;
            this.OutputRotation = this.GetAngleFromMatrix(finalMat);
            this.OutputComponentBox = fiducialFind.OutputBox;
        }//end OnExecute

        /// <summary>
        /// Returns how far rotationCenter moves under the matrix: it maps the point and subtracts
        /// the point itself. Example: a = 1, b = 0, cx = 5, cy = -2, center (100, 50) gives (5,
        /// -2). With a = 0, b = 1 and no translation, center (10, 0) maps to (0, 10), giving (-10,
        /// 10).
        /// </summary>
        private CvPoint2D32f GetFinalTranslation(CvMat completeMatrix, CvPoint2D32f rotationCenter)
        {
            float tx, ty;

            float cx = (float)completeMatrix.GetReal2D(0, 2); //get x translation
            float cy = (float)completeMatrix.GetReal2D(1, 2); //get y translation
            float a = (float)completeMatrix.GetReal2D(0, 0); //get cos(phy)
            float b = (float)completeMatrix.GetReal2D(1, 0); //get sin(phy)

            // The formula treats element (0,1) as -b and element (1,1) as a without reading them.
            tx = cx + rotationCenter.X * a - rotationCenter.Y * b - rotationCenter.X;
            ty = cy + rotationCenter.X * b + rotationCenter.Y * a - rotationCenter.Y;

            return (new CvPoint2D32f(tx, ty));
        }//end GetFinalTranslation

        /// <summary>
        /// Reads only element (1,0), so the result lies in [-90, 90] degrees and its sign is
        /// flipped before returning; for example 0.5 gives asin 30 degrees and a result of -30.
        /// Because the cosine is never consulted, a turn of 120 degrees reads back as 60 before the
        /// sign flip.
        /// </summary>
        private float GetAngleFromMatrix(CvMat mat)
        {
            double rad;
            float deg;

            rad = Math.Asin(mat.GetReal2D(1, 0));
            deg = (float)(rad * BaseFunctions.RAD2DEG);
            
            return (-deg);
        }//end GetAngleFromMatrix
    }
}
