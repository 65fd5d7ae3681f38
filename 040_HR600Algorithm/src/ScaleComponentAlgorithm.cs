/*
 * Resizes a component image and its oriented bounding box by a scale factor that is either taken
 * directly from an input or estimated by template matching. In estimation mode, the axis-aligned
 * crop of the bounding box is cut from the template image and searched for in the search image.
 * The pixel distance between the match and the crop's original top-left corner, together with the
 * motor shift and the reference scale, gives the factor. A factor outside the min/max range, or a
 * failed estimate, passes the inputs through unchanged. Scaling is about the centre of the
 * component image, whose size each run stores; ScaleAllPoints reuses that centre and the last
 * applied factor.
 */
namespace HR600Algorithm
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using DorviTro.Algorithms;
  using DorviTro.Core;
  using DorviTro.Core.Diagnostics;
  using OpenCvSharp;
  using System.ComponentModel;

  /// <summary>
  /// Scales the component template to the size it's scaled in the real image.
  /// </summary>
  public class ScaleComponentAlgorithm : Algorithm
  {
    // Location of the template in the original template image.
    private CvPoint positionOfTemplateRectInOriginalImage = new CvPoint(0, 0);

    // Assume it is like a DCECCD camera. Shouldn't make any difference, but may be necessary precision is requried.
    private int imageWidth = 1280;

    // Assume it is like a DCECD camera.
    private int imageHeight = 1024;

    // Factor the last run applied to the output image; 1 while the image is left unscaled.
    private double appliedScaleFactor = 1.0;

    /// <summary>
    /// The path is joined to the file names by plain string concatenation, so it must end with a
    /// separator.
    /// </summary>
    private string testImagePath = @"..\";

    /// <summary>
    /// While true, each run writes PNG files into testImagePath.
    /// </summary>
    private bool saveTestImages = true;

    /// <summary>
    /// Handed to the base class in OnInitInstance; its values are read on every run.
    /// </summary>
    private ScaleEstimationAlgorithmParameters parameters = new ScaleEstimationAlgorithmParameters();

    public ScaleEstimationAlgorithmParameters Parameters
    {
      get { return this.parameters; }
    }

    public bool SaveTestImages
    {
      get { return this.saveTestImages; }
      set { this.saveTestImages = value; }
    }

    public string TestImagePath
    {
      get { return this.testImagePath; }
      set { this.testImagePath = value; }
    }

    #region Input properties

    /// <summary>
    /// Reads the item registered in OnInitInstance; the as cast gives null when the item is not an
    /// IplImage.
    /// </summary>
    public IplImage InputComponentImage
    {
      get
      {
        return this.Data.Inputs[DataNames.InputComponentImage].Item as IplImage;
      }

      set
      {
        this.Data.Inputs[DataNames.InputComponentImage].Item = value;
      }
    }
    public IplImage InputTemplateImage
    {
      get
      {
        return this.Data.Inputs[DataNames.InputTemplateImage].Item as IplImage;
      }

      set
      {
        this.Data.Inputs[DataNames.InputTemplateImage].Item = value;
      }
    }
    public IplImage InputSearchImage
    {
      get
      {
        return this.Data.Inputs[DataNames.InputSearchImage].Item as IplImage;
      }

      set
      {
        this.Data.Inputs[DataNames.InputSearchImage].Item = value;
      }
    }
    /// <summary>
    /// Unboxing cast; it throws if the item holds null or a value of another type.
    /// </summary>
    public CvBox2D InputBoundingBox
    {
      get
      {
        return (CvBox2D)this.Data.Inputs[DataNames.InputBoundingBox].Item;
      }

      set
      {
        this.Data.Inputs[DataNames.InputBoundingBox].Item = value;
      }
    }

    /// <summary>
    /// In constant mode this is the factor itself; in estimation mode it is a divisor inside
    /// CalculateScaleFactor.
    /// </summary>
    public Double InputReferenceScaleFactor
    {
      get
      {
        return (Double)this.Data.Inputs[DataNames.InputReferenceScaleFactor].Item;
      }

      set
      {
        this.Data.Inputs[DataNames.InputReferenceScaleFactor].Item = value;
      }
    }
    
    #endregion

    #region Output properties

    /// <summary>
    /// The setter is private: only OnExecute and WriteErrrorOutput write this output.
    /// </summary>
    public IplImage OutputScaledComponentImage
    {
      get
      {
        return this.Data.Outputs[DataNames.OutputScaledComponentImage].Item as IplImage;
      }

      private set
      {
        this.Data.Outputs[DataNames.OutputScaledComponentImage].Item = value;
      }
    }

    public CvBox2D OutputScaledBoundingBox
    {
      get
      {
        return (CvBox2D)this.Data.Outputs[DataNames.OutputScaledBoundingBox].Item;
      }

      private set
      {
        this.Data.Outputs[DataNames.OutputScaledBoundingBox].Item = value;
      }
    }

    #endregion

    /// <summary>
    /// Initializes the inputs, outputs.
    /// Use the inputs to initialize the corresponding parameters for the algorithm.
    /// </summary>
    protected override void OnInitInstance()
    {
      // Registers the keys that the input and output properties index, so this must run before any
      // of them is accessed.
      this.Inputs.Add(DataNames.InputComponentImage, new DataItem(typeof(IplImage)));
      this.Inputs.Add(DataNames.InputTemplateImage, new DataItem(typeof(IplImage)));
      this.Inputs.Add(DataNames.InputBoundingBox, new DataItem(typeof(CvBox2D)));
      this.Inputs.Add(DataNames.InputSearchImage, new DataItem(typeof(IplImage)));

      this.Inputs.Add(DataNames.InputReferenceScaleFactor, new DataItem(typeof(Double)));

      this.Outputs.Add(DataNames.OutputScaledComponentImage, new DataItem(typeof(IplImage)));
      this.Outputs.Add(DataNames.OutputScaledBoundingBox, new DataItem(typeof(CvBox2D)));


      this.algorithmParameters = this.parameters;

    }

    protected override void OnExecute()
    {
      // get scale factor
      double referenceScaleFactor;
      // ScaleOBB scales about the centre of this size, in both modes.
      this.imageWidth = this.InputComponentImage.Width;
      // The stored size comes from the component image, not the search image, and sets the centre
      // used by ScaleOBB and ScaleAllPoints.
      this.imageHeight = this.InputComponentImage.Height;
      if (this.parameters.UseConstantScaleFactor)
      {
        // Constant mode reads neither the template nor the search image, but the range checks
        // below still apply.
        referenceScaleFactor = this.InputReferenceScaleFactor;
      }
      else
      {
        // A zero reference would make CalculateScaleFactor divide by zero.
        if (this.InputReferenceScaleFactor == 0.0)
        {
          Trace.Write(TraceTypes.Error, "InputReferenceScaleFactor == 0.0");
          WriteErrrorOutput();
          return;
        }

        // create template image
        IplImage templateImage = this.CreateTemplateImageFromBoundingBox(this.InputTemplateImage, this.InputBoundingBox);

        // locate template in component
        CvPoint bestLocation;
        // False when the search image is too small, when matching throws, or when the peak
        // correlation is not above MinMatchingCorrelation.
        if (!this.MatchTemplate(this.InputSearchImage, templateImage, out bestLocation))
        {
          Trace.Write(TraceTypes.Error, "Component scale estimation failed. No scaling correction will be done.");
          WriteErrrorOutput();
          return;
        }

        // calc distance
        double pixelDistance = Distance(bestLocation, positionOfTemplateRectInOriginalImage);

        // calc scaling factor
        referenceScaleFactor = CalculateScaleFactor(pixelDistance, this.parameters.MotorShift, InputReferenceScaleFactor);
        // The crop's top-left corner was stored by CreateTemplateImageFromBoundingBox above, so
        // that call must precede the distance.
        Trace.WriteInfo("Component scale factor: " + referenceScaleFactor.ToString());


        // These files are only written in estimation mode; the component images are saved further
        // below in both modes.
        if (this.saveTestImages)
        {
          templateImage.SaveImage(this.testImagePath + "template.png");
          this.InputTemplateImage.SaveImage(this.testImagePath + "image1.png");
          this.InputSearchImage.SaveImage(this.testImagePath + "image2.png");

          IplImage absDiffImage = this.CreateMatchingTestImage(this.InputSearchImage, templateImage, bestLocation);
          absDiffImage.SaveImage(this.testImagePath + "absDiff.png");
          GC.KeepAlive(absDiffImage);
        }
        // Keeps the template image reachable until this point.
        GC.KeepAlive(templateImage);
      }

      // With the defaults, factors from 0.9 to 8.0 inclusive pass; 0.9 itself is accepted, since
      // only smaller values fail.
      if (referenceScaleFactor < this.parameters.MinScaleFactor)
      {
        Trace.Write(TraceTypes.Error, "Calculated scale factor is too low. No scaling correction will be done.");
        WriteErrrorOutput();
        return;
      }

      if (referenceScaleFactor > this.parameters.MaxScaleFactor)
      {
        Trace.Write(TraceTypes.Error, "Calculated scale factor is too high. No scaling correction will be done.");
        WriteErrrorOutput();
        return;
      }

      // resize component template
      IplImage resizedComponentTemplate = ResizeComponentTemplate(this.InputComponentImage, referenceScaleFactor);

      // put OBB into scaled space
      CvBox2D scaledBoundingBox = ScaleOBB(this.InputBoundingBox, referenceScaleFactor);

      if (this.saveTestImages)
      {
        this.InputComponentImage.SaveImage(this.testImagePath + "component.png");
        IplImage scaledComponentWithBoundingBox = resizedComponentTemplate.Clone();
        CreateComponentRoiAlgorithm.DrawBox(ref scaledComponentWithBoundingBox, scaledBoundingBox);
        scaledComponentWithBoundingBox.SaveImage(this.testImagePath + "scaledComponent.png");
        GC.KeepAlive(scaledComponentWithBoundingBox);
      }

      // When the factor is exactly 1.0, the output is the same image instance as the input.
      this.OutputScaledComponentImage = resizedComponentTemplate;
      this.OutputScaledBoundingBox = scaledBoundingBox;
      // Recorded so that ScaleAllPoints later applies the same factor to points.
      this.appliedScaleFactor = referenceScaleFactor;
    }

    /// <summary>
    /// Fallback that passes the inputs through and resets the factor to 1, so ScaleAllPoints then
    /// maps every point onto itself ((p - c) * 1 + c = p).
    /// </summary>
    private void WriteErrrorOutput()
    {
      this.OutputScaledComponentImage = this.InputComponentImage;
      this.OutputScaledBoundingBox = this.InputBoundingBox;
      this.appliedScaleFactor = 1.0;
    }

    private Boolean MatchTemplate(IplImage searchImage, IplImage template, out CvPoint bestLocation)
    {
      bestLocation = new CvPoint(0, 0);

      // MatchTemplate produces one score per placement; for example, a 640x480 search image and a
      // 100x80 template give a 541x401 result.
      int w = searchImage.Width - template.Width + 1;
      int h = searchImage.Height - template.Height + 1;
      // At least two placements are needed in each direction, so the template must be at least one
      // pixel smaller than the search image in both dimensions.
      if (w < 2 || h < 2)
      {
        return false;
      }

      IplImage resultImage = new IplImage(w, h, BitDepth.F32, 1);

      try
      {
        searchImage.MatchTemplate(template, resultImage, MatchTemplateMethod.CCoeffNormed);
      }
      catch (OpenCVException ex)
      {
        Trace.Write(ex);
        return false;
      }
      catch (Exception ex)
      {
        Trace.Write(ex);
        return false;
      }

      CvPoint maxLoc;
      double minVal, maxVal;
      // The fourth out parameter receives the position of the highest CCoeffNormed score, which is
      // the best match.
      resultImage.MinMaxLoc(out minVal, out maxVal, out maxLoc, out bestLocation);

      Trace.WriteInfo("ScaleEstimationAlgorithm matching correlation: " + maxVal.ToString());

      // CCoeffNormed scores lie between -1 and 1; the comparison is strict, so with the default a
      // peak of exactly 0.5 fails.
      if (maxVal > parameters.MinMatchingCorrelation)
      {
        return true;
      }

      return false;
    }

    private Double Distance(CvPoint bestLocation, CvPoint originalLocation)
    {
      return BaseFunctions.Distance(bestLocation, originalLocation);
    }

    /// <summary>
    /// Crops the rectangular part that is bounded by the bounding box.
    /// </summary>
    /// <param name="image"></param>
    /// <param name="box"></param>
    /// <returns></returns>
    public IplImage CreateTemplateImageFromBoundingBox(IplImage image, CvBox2D box)
    {
      // The crop is the axis-aligned rectangle around the rotated box. The ROI is set on the input
      // image only for the copy and then reset.
      CvRect r = BaseFunctions.AABBfromOBB(box);
      IplImage roiImage = new IplImage(r.Width, r.Height, image.Depth, image.NChannels);
      image.SetROI(r);
      image.Copy(roiImage);
      image.ResetROI();

      // Side effect that OnExecute relies on when it measures the distance to the match.
      this.positionOfTemplateRectInOriginalImage = r.TopLeft;

      return roiImage;
    }

    /// <summary>
    /// Example: motorShift 7000, referenceScale 2.0 and distance 500 give 7000 / (2.0 * 500) = 7.0.
    /// With a positive reference, a zero distance gives +Infinity, which the MaxScaleFactor check
    /// rejects.
    /// </summary>
    public static double CalculateScaleFactor(double distance, int motorShift, double referenceScale)
    {
      return (double)motorShift / (referenceScale * distance);
    }

    public static IplImage ResizeComponentTemplate(IplImage component, double scale)
    {
      // An exact 1.0 skips resampling and returns the same instance.
      if (scale == 1.0)
      {
        return component;
      }

      return BaseFunctions.ScaleImage(component, scale);
    }

    /// <summary>
    /// Uniform scaling about imageCenter. For example, with centre (640, 512), point (740, 512) and
    /// scale 2, the result is (840, 512).
    /// </summary>
    public static CvPoint2D32f ScalePointPosition(CvPoint2D32f point, float scale, CvPoint2D32f imageCenter)
    {
      CvPoint2D32f newPoint = new CvPoint2D32f()
      {
        X =(point.X - imageCenter.X) * scale + imageCenter.X,
        Y=(point.Y - imageCenter.Y) * scale + imageCenter.Y
      };

      return newPoint;
    }

    /// <summary>
    /// Corrects points taken the resizing of the image into account.
    /// </summary>
    /// <param name="points">List of points to correct for scaling.</param>
    /// <returns></returns>
    public List<CvPoint2D32f> ScaleAllPoints(List<CvPoint2D32f> points)
    {
      // A null list passes through as null.
      if (points == null)
      {
        return null;
      }

      CvPoint2D32f imageCenter = new CvPoint2D32f()
      {
        X = this.imageWidth * 0.5f,
        Y = this.imageHeight * 0.5f
      };

      // This uses the factor the last run applied to the image (estimated or constant, 1 when it
      // was left unscaled) and centres on the image size stored by that run.
      var scale = (float)this.appliedScaleFactor;

      // Builds a new list; the input list is not modified.
      return points.Select(p => ScalePointPosition(p, scale, imageCenter)).ToList();
    }

    /// <summary>
    /// Scales the box about the image centre: it measures the scaled distances from corner 0 to its
    /// width and height neighbours, moves the centre, and keeps the angle.
    /// </summary>
    private CvBox2D ScaleOBB(CvBox2D box, double scale)
    {
      CvPoint2D32f[] boxPoints = new CvPoint2D32f[4];
      boxPoints = box.BoxPoints();
      // get nearest corners
      int width, height;
      {
        width = 2;
        height = 2;
        var wmin = double.MaxValue;
        var hmin = double.MaxValue;

        // Picks the corners whose distance from corner 0 best matches the width and the height.
        // For a 100x40 box, the neighbours lie 100 and 40 away and the diagonal about 107.7, so
        // each size finds its own neighbour.
        for (int i = 1; i < 4; i++)
        {
          var d = BaseFunctions.Distance(boxPoints[0], boxPoints[i]);
          var dw = Math.Abs(d - box.Size.Width);
          var dh = Math.Abs(d - box.Size.Height);

          if (dw < wmin)
          {
            width = i;
            wmin = dw;
          }

          if (dh < hmin)
          {
            height = i;
            hmin = dh;
          }
        }

      }


      // Uses the size stored by OnExecute, so this must run after that assignment.
      CvPoint2D32f imageCenter = new CvPoint2D32f() 
      { 
        X=this.imageWidth * 0.5f,
        Y=this.imageHeight * 0.5f
      };

      // scale points
      float fscale = (float)scale;
      var centern = ScalePointPosition(boxPoints[0], fscale, imageCenter);
      var widthn = ScalePointPosition(boxPoints[width], fscale, imageCenter);
      var heightn = ScalePointPosition(boxPoints[height], fscale, imageCenter);

      // A uniform scale multiplies lengths by the factor, so a width of 100 at scale 2 becomes
      // 200.
      float lw = (float)BaseFunctions.Distance(centern, widthn);
      float lh = (float)BaseFunctions.Distance(centern, heightn);

      CvSize2D32f sizen = new CvSize2D32f(lw, lh);
      CvPoint2D32f cn = ScalePointPosition(box.Center, fscale, imageCenter);
      return new CvBox2D(cn, sizen, box.Angle);
    }

    /// <summary>
    /// Copies the search image and replaces the matched region with its absolute difference from
    /// the template, so a good match shows up as a dark area; the template and the search image
    /// must share depth and channel count.
    /// </summary>
    private IplImage CreateMatchingTestImage(IplImage searchImage, IplImage template, CvPoint location)
    {
      IplImage result = searchImage.Clone();
      CvRect loc = new CvRect(location, template.Size);

      result.SetROI(loc);
      template.AbsDiff(result, result);
      result.ResetROI();

      return result;
    }

    /// <summary>
    /// Defines the parameters that are intended to be only changed only after commisioning.
    /// </summary>
    public class ScaleEstimationAlgorithmParameters : AlgorithmParameters
    {
      /// <summary>
      /// Defaults. UseConstantScaleFactor is true, so the estimation path only runs once it is set
      /// to false.
      /// </summary>
      public ScaleEstimationAlgorithmParameters()
      {
        this.Parameters.Add(ParameterNames.MinMatchingCorrelation, 0.5);
        this.Parameters.Add(ParameterNames.MinScaleFactor, 0.9);
        this.Parameters.Add(ParameterNames.MaxScaleFactor, 8.0);
        this.Parameters.Add(ParameterNames.MotorShift, 7000);
        this.Parameters.Add(ParameterNames.UseConstantScaleFactor, true);
      }

      public Double MinMatchingCorrelation
      {
        get { return (Double)this.Parameters[ParameterNames.MinMatchingCorrelation]; }
        set { this.UpdateParameter(ParameterNames.MinMatchingCorrelation, value); }
      }
      public Double MinScaleFactor
      {
        get { return (Double)this.Parameters[ParameterNames.MinScaleFactor]; }
        set { this.UpdateParameter(ParameterNames.MinScaleFactor, value); }
      }
      public Double MaxScaleFactor
      {
        get { return (Double)this.Parameters[ParameterNames.MaxScaleFactor]; }
        set { this.UpdateParameter(ParameterNames.MaxScaleFactor, value); }
      }
      public int MotorShift
      {
        get { return (int)this.Parameters[ParameterNames.MotorShift]; }
        set { this.UpdateParameter(ParameterNames.MotorShift, value); }
      }
      public Boolean UseConstantScaleFactor
      {
        get { return (Boolean)this.Parameters[ParameterNames.UseConstantScaleFactor]; }
        set { this.UpdateParameter(ParameterNames.UseConstantScaleFactor, value); }
      }
    }

    /// <summary>
    /// Keys shared by OnInitInstance and the input and output properties; a key registered under
    /// one name and read under another would fail at lookup.
    /// </summary>
    protected struct DataNames
    {
      public const string InputComponentImage = "InputComponentImage";
      public const string InputBoundingBox = "InputBoundingBox";
      public const string InputTemplateImage = "InputTemplateImage";
      public const string InputSearchImage = "InputSearchImage";
      public const string InputReferenceScaleFactor = "InputReferenceScaleFactor";

      public const string OutputScaledComponentImage = "OutputScaledComponentImage";
      public const string OutputScaledBoundingBox = "OutputScaledBoundingBox";
    }

    /// <summary>
    /// Keys into the parameter table; each one is added in the parameters constructor and read by
    /// the matching property.
    /// </summary>
    public struct ParameterNames
    {
      public const string MinMatchingCorrelation = "MinMatchingCorrelation";
      public const string MinScaleFactor = "MinScaleFactor";
      public const string MaxScaleFactor = "MaxScaleFactor";
      public const string MotorShift = "MotorShift";
      public const string UseConstantScaleFactor = "UseConstantScaleFactor";
    }
  }
}
