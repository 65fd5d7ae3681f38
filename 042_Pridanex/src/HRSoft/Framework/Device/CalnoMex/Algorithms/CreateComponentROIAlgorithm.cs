using System.Collections.Generic;
using OpenCvSharp;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Algorithms
{
  /// <summary>
  /// Class to find the region of components
  /// </summary>
  public class CreateComponentRoiAlgorithm : ICreateComponentROIAlgorithm
  {
    /// <summary>
    /// Stores the status of the algorithm
    /// </summary>
    public AlgorithmStatusType AlgStatus { get; set; }

    /// <summary>
    /// ROIs of the components
    /// </summary>
    public List<CvRect> ComponentROIs { get; set; }

    /// <summary>
    ///  ROI of the fiducial
    /// </summary>
    public CvRect FiducialROI { get; set; }

    /// <summary>
    /// Image to be processed
    /// </summary>
    public IplImage InputImage { get; set; }

    /// <summary>
    /// Processed image
    /// </summary>
    public IplImage OutputImage { get; set; }

    /// <summary>
    /// Disposes all resources used by the class
    /// </summary>
    public void Dispose()
    {

    }

    /// <summary>
    /// Executes the algorithm
    /// </summary>
    public void Execute()
    {
      //Check whether input image exists or not
      if(InputImage != null)
      {
        //Delete old image if already been processed
        DeleteOldMemory();

        //Create a list to store component ROIs
        ComponentROIs = new List<CvRect>();

        // The clone serves only as a same-size, same-format buffer; its pixels are cleared before
        // use.
        OutputImage = InputImage.Clone();
        IplImage imgOutPutDemoGray = InputImage.Clone();

        //Clear the image
        imgOutPutDemoGray.SetZero();

        // Otsu runs only inside the fiducial area, so the automatic level comes from those pixels
        // alone. Outside it, the gray image stays zero from SetZero.
        OutputImage.SetROI(FiducialROI);
        imgOutPutDemoGray.SetROI(FiducialROI);

        //Threshold the image
        Cv.Threshold(OutputImage, imgOutPutDemoGray, 0, 255, ThresholdType.Otsu);

        // The ROIs are reset so later steps work on full-size images. FindComponentROIs sets
        // FiducialROI again in full-image coordinates.
        imgOutPutDemoGray.ResetROI();
        OutputImage.ResetROI();

        //Invert the image
        IplImage processImage = InvertImage(imgOutPutDemoGray);

        //Get ROIs of the components
        FindComponentROIs(processImage, FiducialROI);

        //Removes blobs or unrelated ROIs
        FilterComponentROIs();

        //Mark ROIs
        foreach(CvRect rect in ComponentROIs)
        {
          OutputImage.DrawRect(rect, CvColor.Red);
        }

        //Dispose unused resources
        if(imgOutPutDemoGray != null) imgOutPutDemoGray.Dispose();
        if(processImage != null) processImage.Dispose();
      }
    }

    /// <summary>
    /// Deletes old processed image
    /// </summary>
    private void DeleteOldMemory()
    {
      // The previous output is released before it is replaced. When InputImage is null, Execute
      // skips everything and the old output and list stay as they were.
      if(OutputImage != null) OutputImage.Dispose();
      while(ComponentROIs?.Count > 0) ComponentROIs.RemoveAt(ComponentROIs.Count - 1);
    }

    /// <summary>
    /// Function to remove wrong ROIs
    /// ie; blob artifacts
    /// </summary>
    private void DeleteWrongComponentROIs(CvRect maxRect)
    {
      List<int> wrongIndex = new List<int>();
      List<CvRect> newCvRect = new List<CvRect>();

      //Mark ROIs whose width and height are both below 60% of the maximum
      for(int i = 0; i < ComponentROIs.Count; i++)
      {
        // A rect is dropped only when both sides are under 60% of the largest. For a 100x50
        // maximum, 59x29 is dropped, while 59x40 and 70x10 are kept.
        if( ComponentROIs[i].Width < maxRect.Width - 0.40 * maxRect.Width &&
            ComponentROIs[i].Height < maxRect.Height - 0.40 * maxRect.Height)
        {
            wrongIndex.Add(i);
        }
      }

      //Keep ROIs that are not marked for deletion
      for (int i = 0; i < ComponentROIs.Count; i++)
      {
        bool isFound = false;
        for (int j = 0; j < wrongIndex.Count; j++)
        {
          if (i == wrongIndex[j]) { isFound = true; break; }
        }
        if (!isFound)
        {
          newCvRect.Add(new CvRect(ComponentROIs[i].X, ComponentROIs[i].Y, ComponentROIs[i].Width, ComponentROIs[i].Height));
        }
      }

      // The list object is refilled rather than replaced, so references to ComponentROIs still see
      // the filtered result.
      ComponentROIs.Clear();
      for(int i=0; i<newCvRect.Count;i++) ComponentROIs.Add(new CvRect(newCvRect[i].X, newCvRect[i].Y, newCvRect[i].Width, newCvRect[i].Height));
      newCvRect.Clear();
    }

    /// <summary>
    /// Filters ROIs of the components
    /// </summary>
    private void FilterComponentROIs()
    {
      //Find the maximum ROI width and height
      CvRect maxRect = GetMaximumOfAllROIs();
      DeleteWrongComponentROIs(maxRect);
    }

    /// <summary>
    /// Finds the ROIs of the components
    /// </summary>
    private void FindComponentROIs(IplImage processImage, CvRect processROI)
    {
      if(processImage != null)
      {
        // The inverted image is 255 outside the fiducial area. Limiting the search to FiducialROI
        // keeps that border from becoming a contour.
        processImage.SetROI(processROI);
        using(CvMemStorage storage = new CvMemStorage())
        {
          CvSeq<CvPoint> firstContour;
          // In tree mode, HNext walks only the outermost contours, so holes and nested shapes
          // inside a component add no boxes.
          Cv.FindContours(processImage, storage, out firstContour, CvContour.SizeOf, ContourRetrieval.Tree, ContourChain.ApproxSimple, new CvPoint(0, 0));

          while(firstContour != null)
          {
            // BoundingRect is relative to the ROI, so the ROI offset is added to get full-image
            // coordinates.
            CvRect rect = firstContour.BoundingRect();

            //get original postion
            CvRect origRect = new CvRect(rect.X + processROI.X
                                          , rect.Y + processROI.Y
                                         , rect.Width, rect.Height);

            //Add rect to list
            ComponentROIs.Add(origRect);

            firstContour = firstContour.HNext;
          }
        }
        processImage.ResetROI();
      }
    }

    /// <summary>
    /// Function to get maximum width and maximum height of rects
    /// </summary>
    private CvRect GetMaximumOfAllROIs()
    {
      CvRect maxRect = new CvRect(0, 0, 0, 0);

      foreach(CvRect rect in ComponentROIs)
      {
        // Width and height are each the largest of any rect. With 100x20 then 50x80 the result
        // is 100x80. An empty list gives 0x0, and then nothing is filtered out.
        if (rect.Width > maxRect.Width) maxRect.Width = rect.Width;
        if (rect.Height > maxRect.Height) maxRect.Height = rect.Height;
      }

      return maxRect;
    }

    /// <summary>
    /// Function to invert image
    /// </summary>
    /// <param name="image">Image to be inverted</param>
    /// <returns>Inverted image</returns>
    private IplImage InvertImage(IplImage image)
    {
      //Create a white image
      IplImage whiteImage = new IplImage(image.Size, image.Depth, image.NChannels);
      whiteImage.Set(new CvScalar(255.0, 255.0, 255.0));

      //Invert
      IplImage invertedImage = new IplImage(image.Size, image.Depth, image.NChannels);
      // 255 minus each pixel swaps the Otsu result, so dark areas become white foreground for
      // FindContours.
      whiteImage.Sub(image, invertedImage);
      whiteImage.Dispose();

      return invertedImage;
    }
  }
}
