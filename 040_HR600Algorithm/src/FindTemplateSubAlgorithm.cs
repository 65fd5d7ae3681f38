/*
 * Finds where a stored template lies in a search image and how far it is turned. OnExecute loads
 * the template image and its XML position parameters from the InputTemplatePath directory. It
 * converts the template and the search image to gray, mean-subtracts both, and hands them to a
 * MatchTemplateSimpleAlgorithm configured from this class's parameter set. Component templates are
 * searched inside the caller's InputRoi, and other templates inside the search image's ROI inset
 * by one pixel. The matcher's translation and rotation become the outputs, along with a box built
 * from the template parameters, and debug images are written when SaveTestImages is true.
 */
#pragma warning disable 419

using DorviTro.Algorithms;
using OpenCvSharp;
using System;
using System.IO;
using DorviTro.OpenCVRegionSharp;

namespace HR600Algorithm
{
   public class FindTemplateSubAlgorithm : Algorithm
   {
      #region Constructor

      public FindTemplateSubAlgorithm()
      {
      }

      #endregion

      #region Public Properties

      /// <summary>
      /// These keys serve both as the dictionary keys seeded in the parameters constructor and as
      /// the lookups in the property accessors, so changing a constant changes the stored key.
      /// </summary>
      public struct ParameterNames
      {
         public const string MatchingMethod = "MatchingMethod";
         public const string RotationTolerance = "RotationTolerance";
         public const string RotationToleranceStep = "RotationToleranceStep";
         public const string RoiGrowFactor = "RoiGrowFactor";
         public const string UseMultiThreading = "UseMultiThreading";
         public const string NumberOfThreadsLeftForOtherOperations = "NumberOfThreadsLeftForOtherOperations";
         public const string MeanSubSmoothingSize = "MeanSubSmoothingSize";
         public const string MeanSubInvert = "MeanSubInvert";
      }

      public FindTemplateSubAlgorithmParameters Parameters
      {
         get { return parameters; }
      }

      /// <summary>
      /// The constructor seeds every key so each getter finds a value. The getters unbox with an
      /// exact-type cast, so a value stored as the wrong boxed type throws; this is why the doubles
      /// are written as 30.0 and 1.3 rather than integers.
      /// </summary>
      public class FindTemplateSubAlgorithmParameters : AlgorithmParameters
      {
         // Constructor
         public FindTemplateSubAlgorithmParameters()
         {
            Parameters.Add(ParameterNames.MatchingMethod, (int) MatchTemplateMethod.SqDiffNormed);
            Parameters.Add(ParameterNames.RotationTolerance, 30.0);
            Parameters.Add(ParameterNames.RotationToleranceStep, 0.1);
            Parameters.Add(ParameterNames.RoiGrowFactor, 1.3);
            Parameters.Add(ParameterNames.UseMultiThreading, true);
            Parameters.Add(ParameterNames.NumberOfThreadsLeftForOtherOperations, 1);
            Parameters.Add(ParameterNames.MeanSubSmoothingSize, 199);
            // Kept as an int rather than a bool; OnExecute treats only the value 1 as true and any
            // other value as false.
            Parameters.Add(ParameterNames.MeanSubInvert, 1);
         }

         #region Public Properties

         /// <summary>
         /// Holds a MatchTemplateMethod as an int; OnExecute casts it back to the enum before
         /// giving it to the matcher.
         /// </summary>
         public int MatchingMethod
         {
            get { return (int) Parameters[ParameterNames.MatchingMethod]; }
            set { UpdateParameter(ParameterNames.MatchingMethod, value); }
         }

         public int MeanSubSmoothingSize
         {
            get { return (int) Parameters[ParameterNames.MeanSubSmoothingSize]; }
            set { UpdateParameter(ParameterNames.MeanSubSmoothingSize, value); }
         }

         public int MeanSubInvert
         {
            get { return (int) Parameters[ParameterNames.MeanSubInvert]; }
            set { UpdateParameter(ParameterNames.MeanSubInvert, value); }
         }

         public double RotationTolerance
         {
            get { return (double) Parameters[ParameterNames.RotationTolerance]; }
            set { UpdateParameter(ParameterNames.RotationTolerance, value); }
         }

         public double RotationToleranceStep
         {
            get { return (double) Parameters[ParameterNames.RotationToleranceStep]; }
            set { UpdateParameter(ParameterNames.RotationToleranceStep, value); }
         }

         public double RoiGrowFactor
         {
            get { return (double) Parameters[ParameterNames.RoiGrowFactor]; }
            set { UpdateParameter(ParameterNames.RoiGrowFactor, value); }
         }

         public bool UseMultiThreading
         {
            get { return (bool) Parameters[ParameterNames.UseMultiThreading]; }
            set { UpdateParameter(ParameterNames.UseMultiThreading, value); }
         }

         public int NumberOfThreadsLeftForOtherOperations
         {
            get { return (int) Parameters[ParameterNames.NumberOfThreadsLeftForOtherOperations]; }
            set { UpdateParameter(ParameterNames.NumberOfThreadsLeftForOtherOperations, value); }
         }

         #endregion
      }

      /// <summary>
      /// Keys under which OnInitInstance registers the input and output items and under which the
      /// properties below read and write them.
      /// </summary>
      public struct DataNames
      {
         public const string InputTemplatePath = "InputTemplatePath";
         public const string InputTemplateType = "InputTemplateType";
         public const string InputSearchImage = "InputSearchImage";
         public const string InputRoi = "InputRoi";

         public const string OutputTranslationX = "OutputTranslationX";
         public const string OutputTranslationY = "OutputTranslationY";
         public const string OutputRotation = "OutputRotation";
         public const string OutputBox = "OutputBox";
      }

      public string InputTemplatePath
      {
         get { return (string) Data.Inputs[DataNames.InputTemplatePath].Item; }
         set { Data.Inputs[DataNames.InputTemplatePath].Item = value; }
      }

      public TemplateType InputTemplateType
      {
         get { return (TemplateType) Data.Inputs[DataNames.InputTemplateType].Item; }
         set { Data.Inputs[DataNames.InputTemplateType].Item = value; }
      }

      public IplImage InputSearchImage
      {
         // Unlike the other getters, this uses "as", so an item that is not an IplImage yields
         // null instead of throwing.
         get { return Data.Inputs[DataNames.InputSearchImage].Item as IplImage; }
         set { Data.Inputs[DataNames.InputSearchImage].Item = value; }
      }

      public CvRect InputRoi
      {
         get { return (CvRect) Data.Inputs[DataNames.InputRoi].Item; }
         set { Data.Inputs[DataNames.InputRoi].Item = value; }
      }


      /// <summary>
      /// The output setters are private, so only OnExecute fills these items; reading them before a
      /// run unboxes whatever the item holds.
      /// </summary>
      public float OutputTranslationX
      {
         get { return (float) Data.Outputs[DataNames.OutputTranslationX].Item; }
         private set { Data.Outputs[DataNames.OutputTranslationX].Item = value; }
      }

      public float OutputTranslationY
      {
         get { return (float) Data.Outputs[DataNames.OutputTranslationY].Item; }
         private set { Data.Outputs[DataNames.OutputTranslationY].Item = value; }
      }

      public float OutputRotation
      {
         get { return (float) Data.Outputs[DataNames.OutputRotation].Item; }
         private set { Data.Outputs[DataNames.OutputRotation].Item = value; }
      }

      public CvBox2D OutputBox
      {
         get { return (CvBox2D) Data.Outputs[DataNames.OutputBox].Item; }
         private set { Data.Outputs[DataNames.OutputBox].Item = value; }
      }

      public string TestImagePath
      {
         get { return testImagePath; }
         set { testImagePath = value; }
      }

      /// <summary>
      /// Defaults to true through the field initializer, so test images are written unless a caller
      /// turns this off.
      /// </summary>
      public bool SaveTestImages
      {
         get { return saveTestImages; }
         set { saveTestImages = value; }
      }

      #endregion

      #region Protected Methods

      /// <summary>
      /// Declares each named input and output with its expected type and points the base-class
      /// parameter reference at this instance's parameter set, so the properties and the base class
      /// see the same values.
      /// </summary>
      protected override void OnInitInstance()
      {
         Inputs.Add(DataNames.InputTemplatePath, new DataItem(typeof (string)));
         Inputs.Add(DataNames.InputTemplateType, new DataItem(typeof (TemplateType)));
         Inputs.Add(DataNames.InputSearchImage, new DataItem(typeof (IplImage)));
         Inputs.Add(DataNames.InputRoi, new DataItem(typeof (CvRect)));


         Outputs.Add(DataNames.OutputTranslationX, new DataItem(typeof (float)));
         Outputs.Add(DataNames.OutputTranslationY, new DataItem(typeof (float)));
         Outputs.Add(DataNames.OutputRotation, new DataItem(typeof (float)));
         Outputs.Add(DataNames.OutputBox, new DataItem(typeof (CvBox2D)));

         algorithmParameters = parameters;
      }

      protected override void OnExecute()
      {
         // Local variables
         string fileName;
         bool meanSubInvert = (parameters.MeanSubInvert == 1) ? true : false;

         // Read template parameters of template 
         var templateParameters = new TemplateParameters();
         // Any template type other than Component takes the target branch. Paths are joined with
         // backslashes: a Component template reads componentTemplate.xml and componentOrig.png,
         // and any other type reads targetTemplate.xml and targetTemplate.png.
         var directory = new DirectoryInfo(InputTemplatePath);
         if (InputTemplateType == TemplateType.Component)
         {
            fileName = "componentOrig";
            templateParameters.Load(directory.FullName + "\\componentTemplate.xml");
         }
         else
         {
            fileName = "targetTemplate";
            templateParameters.Load(directory.FullName + "\\targetTemplate.xml");
         }
         var loadedImageNotConverted = new IplImage(directory.FullName + "\\" + fileName + ".png");
         var loadedTemplate = BaseFunctions.ConvertToGrayImage(loadedImageNotConverted);

         // Convert input search image to gray 8 bit
         InputSearchImage = BaseFunctions.ConvertToGrayImage(InputSearchImage);

         // The converted search image is written back through the InputSearchImage setter, as is
         // the mean-subtracted one after it, so after a run the input item holds the processed
         // image rather than the caller's original.
         if (saveTestImages)
         {
            InputSearchImage.SaveImage(testImagePath + "_targetOrg.png");
            loadedTemplate.SaveImage(testImagePath + "_templateOrg.png");
         }

         // Mean sub loaded Template
         loadedTemplate = BaseFunctions.MeanSubImg(loadedTemplate, parameters.MeanSubSmoothingSize, meanSubInvert);

         // Mean sub Image
         InputSearchImage = BaseFunctions.MeanSubImg(InputSearchImage, parameters.MeanSubSmoothingSize, meanSubInvert);

         // Template and search image are mean-subtracted with the same smoothing size and invert
         // flag, so the matcher compares images prepared the same way.
         if (saveTestImages)
         {
            InputSearchImage.SaveImage(testImagePath + "_targetSub.png");
            loadedTemplate.SaveImage(testImagePath + "_templateSub.png");
         }
         // Configure Match Template algorithm
         matchTemplateAlgorithm.PreferredMatchingMethod = (MatchTemplateMethod) parameters.MatchingMethod;
         // The parameters are held as doubles, but the matcher takes floats, so each value is
         // narrowed here.
         matchTemplateAlgorithm.Parameters.RotationTolerance = (float) parameters.RotationTolerance;
         matchTemplateAlgorithm.Parameters.RotationToleranceStep = (float) parameters.RotationToleranceStep;
         matchTemplateAlgorithm.Parameters.RoiGrowFactor = (float) parameters.RoiGrowFactor;
         matchTemplateAlgorithm.Parameters.UseMultiThreading = parameters.UseMultiThreading;
         matchTemplateAlgorithm.Parameters.NumberOfThreadsLeftForOtherOperations = parameters.NumberOfThreadsLeftForOtherOperations;
         matchTemplateAlgorithm.Parameters.KeepDataForExtendedAlgorithm = false;

         // Set input parameters
         matchTemplateAlgorithm.InputTargetImage = InputSearchImage;

         // Create Box from template parameters
         var box = CreateBoxFromTemplateParameters(templateParameters);

         // Create ROI if neccessary, component/target different
         IplImage inputImageTemplate;
         // For a Component, the caller's InputRoi is the search area and the matcher is told not
         // to derive an ROI from the component box. Otherwise the search image's own ROI, inset by
         // one pixel, is used and the matcher derives the ROI from the box.
         if (InputTemplateType == TemplateType.Component)
         {
            matchTemplateAlgorithm.TargetRoi = InputRoi;
            matchTemplateAlgorithm.Parameters.CreateRoiFromComponentBox = false;
            matchTemplateAlgorithm.BlackenEverythingButRoi = true;
            inputImageTemplate = loadedTemplate;
         }
         else
         {
            // Leave a 1 pixel border around _targetSub images for detection to work
            var tmpTargetRoi = InputSearchImage.ROI;
            // Shrinking by 2 and shifting by 1 insets each side by one pixel; for example, a
            // 640×480 ROI at (0,0) becomes 638×478 at (1,1).
            tmpTargetRoi.Width -= 2;
            tmpTargetRoi.Height -= 2;
            tmpTargetRoi.X += 1;
            tmpTargetRoi.Y += 1;

            matchTemplateAlgorithm.TargetRoi = tmpTargetRoi;
            matchTemplateAlgorithm.Parameters.CreateRoiFromComponentBox = true;
            matchTemplateAlgorithm.BlackenEverythingButRoi = true;
            inputImageTemplate = loadedTemplate;
         }
         matchTemplateAlgorithm.InputComponentImage = inputImageTemplate;
         matchTemplateAlgorithm.InputComponentOBB = box;

         // Set after the branch, so the blackened area always equals whichever search rectangle
         // was chosen above.
         matchTemplateAlgorithm.BlackRoi = matchTemplateAlgorithm.TargetRoi;

         // The outputs are read right after this call, so they reflect this run's inputs and
         // settings.
         matchTemplateAlgorithm.Execute();

         OutputTranslationX = matchTemplateAlgorithm.OutputTranslationX;
         OutputTranslationY = matchTemplateAlgorithm.OutputTranslationY;
         OutputRotation = matchTemplateAlgorithm.OutputRotation;
         // The box comes from the template parameters alone and is not moved or turned by the
         // found translation or rotation; callers apply those outputs themselves.
         OutputBox = box;

         #region Create Debug Image
         if (saveTestImages)
         {
            // For the debug image, the search image is thresholded at 20 to give a region drawn in
            // green (OpenCV scalars are BGR). The template, rotated by the found angle, is pasted
            // into a new image at the found offset, thresholded the same way and drawn in red.
            var templateRoi = OcvRegionSharp.Treshold(InputSearchImage, 20, 255);
            var rotatedTemplate = BaseFunctions.RotateImage(inputImageTemplate, matchTemplateAlgorithm.OutputRotation);

            // transform template to position
            var translationImage = new IplImage(InputSearchImage.Size, InputSearchImage.Depth, InputSearchImage.NChannels);
            // The casts truncate toward zero. For example, a translation of (12.7, -3.2) with
            // template X=100 and Y=50 gives 12 and -3, placing the ROI at (112, 47) with the
            // template's size.
            var roi = new CvRect(((int)OutputTranslationX) + templateParameters.X, ((int)OutputTranslationY) + templateParameters.Y, inputImageTemplate.Size.Width, inputImageTemplate.Size.Height);
            // Negative corners are moved to zero without reducing width or height, so the pasted
            // area shifts rather than being cropped on the left or top.
            if (roi.X < 0)
            {
               roi.X = 0;
            }
            if (roi.Y < 0)
            {
               roi.Y = 0;
            }
            // The right and bottom edges are trimmed to stay at least one pixel inside the image;
            // for example, with width 640, X=600 and width 80, the width becomes 640-600-1 = 39.
            if (roi.X + roi.Width >= translationImage.Width)
            {
               roi.Width = translationImage.Width - roi.X - 1;
            }
            if (roi.Y + roi.Height >= translationImage.Height)
            {
               roi.Height = translationImage.Height - roi.Y - 1;
            }
            // If clamping leaves no area, the paste is skipped, and the red contour comes only
            // from what the new image already holds.
            if (roi.Width > 0 && roi.Height > 0)
            {
               translationImage.SetROI(roi);
               // The rotated template's ROI is set at the origin with the same size as the
               // destination ROI, so Copy sees matching sizes; when clamping cropped the size,
               // only the template's top-left part is copied.
               rotatedTemplate.SetROI(new CvRect(0, 0, roi.Width, roi.Height));
               rotatedTemplate.Copy(translationImage);
               rotatedTemplate.ResetROI();
               translationImage.ResetROI();
            }

            // Uses the same threshold of 20 as the green region, so both outlines are drawn from
            // the same cutoff.
            var translatedTemplateRoi = OcvRegionSharp.Treshold(translationImage, 20, 255);

            var outputImage = BaseFunctions.ConvertToColorImage(InputSearchImage);
            templateRoi.DrawContour(outputImage, new CvScalar(0, 255, 0));
            translatedTemplateRoi.DrawContour(outputImage, new CvScalar(0, 0, 255));
            outputImage.SaveImage(testImagePath + "_MatchResult.png");
         }
         #endregion Create Debug Image
      }

      #endregion

      #region Private Fields

      string testImagePath;
      /// <summary>
      /// This instance is exposed by the Parameters property and shared with the base class in
      /// OnInitInstance, so changes made through either are used at the next OnExecute.
      /// </summary>
      FindTemplateSubAlgorithmParameters parameters = new FindTemplateSubAlgorithmParameters();
      /// <summary>
      /// One matcher is reused across runs; OnExecute sets the target image, ROIs, component image,
      /// box and listed parameters again before each Execute.
      /// </summary>
      MatchTemplateSimpleAlgorithm matchTemplateAlgorithm = new MatchTemplateSimpleAlgorithm();
      bool saveTestImages = true;

      #endregion

      #region Private Methods

      /// <summary>
      /// Creates a Roi by setting the ROI to the center of the search image with
      /// the size of the diagonal of the search image.
      /// </summary>
      /// <param name="template"></param>
      /// <returns></returns>
      private CvRect CreateRoi(IplImage template)
      {
         // Evaluate roi size by taking the diagonal of the template and adding a border
         var sizeDiagonal = Convert.ToInt32(Math.Sqrt((template.Width*template.Width) + (template.Height*template.Height)));

         // The template diagonal, rounded by Convert.ToInt32, is clamped to the smaller of the
         // search image's height and width. The square is then centred in the search image; for
         // example, a 30×40 template in a 640×480 image gives a diagonal of 50 and the ROI (295,
         // 215, 50, 50).
         if (sizeDiagonal > InputSearchImage.Height)
         {
            sizeDiagonal = InputSearchImage.Height;
         }

         if (sizeDiagonal > InputSearchImage.Width)
         {
            sizeDiagonal = InputSearchImage.Width;
         }

         // Integer division, so for an odd size such as 51 the offset is 25.
         int startPoint = sizeDiagonal/2;

         var roi = new CvRect(InputSearchImage.Width/2 - startPoint, InputSearchImage.Height/2 - startPoint,
                              sizeDiagonal, sizeDiagonal);
         return roi;
      }

      /// <summary>
      /// Extends a template image in a new image with the specified size at the specified position
      /// </summary>
      /// <param name="template"></param>
      /// <param name="x"></param>
      /// <param name="y"></param>
      /// <param name="width"></param>
      /// <param name="height"></param>
      /// <returns></returns>
      private IplImage ExtendTemplate(IplImage template, int x, int y, int width, int height)
      {
         // Creates an image of the requested size with the template's depth and channels. The
         // template is copied into the sub-rectangle at (x, y) with the template's own size, so
         // that rectangle must fit inside width×height.
         var extendedImage = new IplImage(width, height, template.Depth, template.NChannels);
         var roi = new CvRect(x, y, template.Width, template.Height);
         extendedImage.SetROI(roi);
         template.Copy(extendedImage);
         extendedImage.ResetROI();
         return extendedImage;
      }

      /// <summary>
      /// Uses the center and the size from the template parameters and sets it as the size (width, height) of the box.
      /// </summary>
      /// <param name="templateParameters"></param>
      /// <returns></returns>
      private CvBox2D CreateBoxFromTemplateParameters(TemplateParameters templateParameters)
      {
         // The parameters give a top-left corner and a size, and the box needs a center. For
         // example, X=100, Y=50, W=40, H=20 gives the center (120, 60), the size 40×20 and angle
         // 0.
         var halfWidth = templateParameters.Width*0.5f;
         var halfHeight = templateParameters.Height*0.5f;
         var centerPoint = new CvPoint2D32f(templateParameters.X + halfWidth, templateParameters.Y + halfHeight);
         var size = new CvSize2D32f(templateParameters.Width, templateParameters.Height);
         return new CvBox2D(centerPoint, size, 0);
      }

      /// <summary>
      /// Uses the virtual overlay algorithm to create a debug image.
      /// </summary>
      /// <param name="template"></param>
      /// <param name="box"></param>
      /// <param name="translationX"></param>
      /// <param name="translationY"></param>
      /// <param name="rotationAngle"></param>
      private void CreateTestImage(IplImage template, CvBox2D box, float translationX, float translationY,
                                   float rotationAngle)
      {
         // Configures an overlay of the template on the current search image at half transparency
         // in real-image mode, using the given box, translation and angle; Execute runs it, and
         // nothing is returned to the caller.
         var virtualOverlay = new VirtualOverlayAlgorithm
         {
            InputComponentImage = template,
            InputComponentOBB = box,
            InputTargetImage = InputSearchImage,
            Parameters = { DisplayMode = VirtualOverlayAlgorithm.DisplayType.RealImage },
            OverlayTransparency = 0.5,
            TranslationX = translationX,
            TranslationY = translationY,
            RotationAngle = rotationAngle
         };
         virtualOverlay.Execute();
      }

      #endregion
   }
}
