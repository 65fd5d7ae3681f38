/*
 * Produces rectangular regions of interest around 40 fiducial positions on the border of the
 * rectangle spanned by two corner points, 10 per side. OnExecute centers a rectangle of
 * InputRoiRectangleSize at each position, stepping along each side in tenths of the
 * corner-to-corner distance. Each rectangle is optionally shifted by Translation and clipped to
 * Border. Indices listed in ExcludeRoi are skipped entirely, and rectangles clipped to nothing are
 * kept as null entries. Inputs come either from the three-argument constructor or from setting the
 * input properties after OnInitInstance has registered them.
 */
#pragma warning disable 419

using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorviTro.Algorithms;
using DorviTro.Core.Parameters;
using OpenCvSharp;

namespace HR600Algorithm
{
   public class GenerateFiducialRoiAlgorithm : Algorithm
   {
      #region Constructors

      public GenerateFiducialRoiAlgorithm() { }
      /// <summary>
      /// Calls OnInitInstance itself so the data items exist before the input properties are
      /// written; the order matters.
      /// </summary>
      public GenerateFiducialRoiAlgorithm(CvPoint topLeft, CvPoint bottomRight, CvSize rectSize)
      {
         Name = GetType().ToString();

         OnInitInstance();
         
         // Set input parameters
         InputTopLeftCorner = topLeft;
         InputBottomRightCorner = bottomRight;
         InputRoiRectangleSize = rectSize;
      }

      #endregion

      #region Public Properties

      /// <summary>
      /// Each setter raises the changing and changed events only when the new value differs from
      /// the stored one.
      /// </summary>
      public class GenerateFiducialRoiAlgorithmParameters : AlgorithmParameters
      {
         public GenerateFiducialRoiAlgorithmParameters()
         {
            Parameters.Add("ExcludeRoi", new Collection<int>());
            // A null Translation means no shift, and a null Border means no clipping.
            Parameters.Add("Translation", null);
            Parameters.Add("Border", null);
         }

         /// <summary>
         /// Collections are compared by reference, so changing the contents of the stored
         /// collection raises no events.
         /// </summary>
         public Collection<int> ExcludeRoi
         {
            get { return (Collection<int>)Parameters["ExcludeRoi"]; }
            set
            {
               if (((Collection<int>)Parameters["ExcludeRoi"]) != value)
               {
                  var paramNameVal = new EventParameterArg("ExcludeRoi", value);
                  OnParameterChanging(paramNameVal);

                  Parameters["ExcludeRoi"] = value;

                  OnParameterChanged(paramNameVal);
               }
            }
         }

         /// <summary>
         /// Lifted nullable comparison: both the null state and the X and Y values are compared.
         /// </summary>
         public CvPoint? Translation
         {
            get { return (CvPoint?)Parameters["Translation"]; }
            set
            {
               if ((CvPoint?)Parameters["Translation"] != value)
               {
                  var paramNameVal = new EventParameterArg("Translation", value);
                  OnParameterChanging(paramNameVal);

                  Parameters["Translation"] = value;

                  OnParameterChanged(paramNameVal);
               }
            }
         }

         public CvRect? Border
         {
            get { return (CvRect?)Parameters["Border"]; }
            set
            {
               if ((CvRect?)Parameters["Border"] != value)
               {
                  var paramNameVal = new EventParameterArg("Border", value);
                  OnParameterChanging(paramNameVal);

                  Parameters["Border"] = value;

                  OnParameterChanged(paramNameVal);
               }
            }
         }
      }

      public struct DataNames
      {
         public const string TopLeftCorner = "TopLeftCorner";
         public const string BottomRightCorner = "BottomRightCorner";

         public const string RoiSize = "RoiSize";

         public const string Roi = "Roi";
      }

      public struct ParameterNames
      {
         public const string ExcludeRoi = "ExcludeRoi";
         public const string Translation = "Translation";
         public const string Border = "Border";
      }

      public CvPoint InputTopLeftCorner
      {
         get { return (CvPoint)Data.Inputs[DataNames.TopLeftCorner].Item; }
         set { Data.Inputs[DataNames.TopLeftCorner].Item = value; }
      }

      public CvPoint InputBottomRightCorner
      {
         get { return (CvPoint)Data.Inputs[DataNames.BottomRightCorner].Item; }
         set { Data.Inputs[DataNames.BottomRightCorner].Item = value; }
      }

      public CvSize InputRoiRectangleSize
      {
         get { return (CvSize)Data.Inputs[DataNames.RoiSize].Item; }
         set { Data.Inputs[DataNames.RoiSize].Item = value; }
      }


      /// <summary>
      /// Null entries mark rectangles clipped to zero or negative size; excluded indices have no
      /// entry at all, so output positions shift after each exclusion.
      /// </summary>
      public Collection<CvRect?> OutputRoi
      {
         get { return (Collection<CvRect?>)Data.Outputs[DataNames.Roi].Item; }
         private set { Data.Outputs[DataNames.Roi].Item = value; }
      }

      public GenerateFiducialRoiAlgorithmParameters Parameters
      {
         get { return parameters; }
      }

      #endregion

      #region Protected Methods
      /// <summary>
      /// Registers the typed items the input and output accessors depend on and gives the base
      /// class the same parameters instance.
      /// </summary>
      protected override void OnInitInstance()
      {
         Inputs.Add(DataNames.TopLeftCorner, new DataItem(typeof(CvPoint)));
         Inputs.Add(DataNames.BottomRightCorner, new DataItem(typeof(CvPoint)));
         Inputs.Add(DataNames.RoiSize, new DataItem(typeof(CvSize)));

         Outputs.Add(DataNames.Roi, new DataItem(typeof(Collection<CvRect?>)));

         algorithmParameters = parameters;
     }

      protected override void OnExecute()
      {
         var roi = new List<CvRect?>();

         // Moves each corner by half the rectangle size so the rectangle is centered on it. Corner
         // (100, 200) with size 50x40 gives (75, 180).
         var topLeft = new CvPoint(InputTopLeftCorner.X - InputRoiRectangleSize.Width / 2, InputTopLeftCorner.Y - InputRoiRectangleSize.Height / 2);  // centerize at main fiducials
         var bottomRight = new CvPoint(InputBottomRightCorner.X - InputRoiRectangleSize.Width / 2, InputBottomRightCorner.Y - InputRoiRectangleSize.Height / 2);  // centerize at other main fiducial
         // The division by 10 is integer division before conversion to float, so a span of 905
         // gives a step of 90.
         var stepSize = new CvSize2D32f((InputBottomRightCorner.X - InputTopLeftCorner.X) / 10, (InputBottomRightCorner.Y - InputTopLeftCorner.Y) / 10);  // 10 spacers

         var excludeRoi = new List<int>(Parameters.ExcludeRoi);  // clone for modification if necessary
         
         for (int i = 0; i < numberFiducials; i++) // just has 40 fiducials for now, 4*10 (10 per side)
         {
            if (excludeRoi.Contains(i)) continue; // don't add any disabled roi

            int X, Y;
            int width = InputRoiRectangleSize.Width, height = InputRoiRectangleSize.Height;
            // Integer division by 10 maps indices 0–9 to the top side, 10–19 to the left, 20–29 to
            // the bottom and 30–39 to the right; this needs numberFiducials to be a multiple of 4.
            switch (i / (numberFiducials / 4))
            {
                  case 0: // top
                     // The top side starts at the top-right corner and moves left; each side
                     // starts at a different corner, so each corner is used once.
                     X = bottomRight.X - (int)(i * stepSize.Width); // direction is opposite, so subtract
                     Y = topLeft.Y;
                     break;
                  case 1: // left
                     X = topLeft.X;
                     // The left side runs downward from the top-left corner.
                     Y = topLeft.Y + (int)((i - numberFiducials / 4) * stepSize.Height);
                     break;
                  case 2: // bottom
                     // The bottom side runs rightward from the bottom-left corner.
                     X = topLeft.X + (int)((i - numberFiducials / 2) * stepSize.Width);
                     Y = bottomRight.Y;
                     break;
                  default: // right
                     X = bottomRight.X;
                     // The right side runs upward from the bottom-right corner.
                     Y = bottomRight.Y - (int)((i - numberFiducials * 3 / 4) * stepSize.Height); // direction is opposite, so subtract
                     break;
            }

            // The shift is applied after placement and before clipping.
            if (Parameters.Translation != null)
            {
               X += Parameters.Translation.Value.X;
               Y += Parameters.Translation.Value.Y;
            }
            if (Parameters.Border != null)
            {
               var border = Parameters.Border.Value;

               // Trims whatever lies outside the border. For a border starting at X = 0, a
               // rectangle at X = -10 with width 50 becomes X = 0 with width 40.
               if (X < border.X)
               {
                  width -= border.X - X;
                  X = border.X;
               }
               if (Y < border.Y)
               {
                  height -= border.Y - Y;
                  Y = border.Y;
               }
               if (X + width > border.X + border.Width)
               {
                  width = border.X + border.Width - X;
               }
               if (Y + height > border.Y + border.Height)
               {
                  height = border.Y + border.Height - Y;
               }
            }

            CvRect? roiToUse = null;
            // A rectangle clipped away entirely still adds an entry, as null.
            if (width > 0 && height > 0)  // don't try to add roi that doesn't exist
            {
               roiToUse = new CvRect(X, Y, width, height);
            }
            roi.Add(roiToUse);
         }

         OutputRoi = new Collection<CvRect?>(roi);
      }
      #endregion

      #region Private Fields

      /// <summary>
      /// Must stay a multiple of 4 for the side selection in OnExecute.
      /// </summary>
      private readonly int numberFiducials = 40; // 10 per side, constant
      readonly GenerateFiducialRoiAlgorithmParameters parameters = new GenerateFiducialRoiAlgorithmParameters();
     #endregion
   }
}
