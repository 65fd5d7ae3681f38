using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorviTro.Algorithms;
using HR600Algorithm;
using OpenCvSharp;
using Xunit;

namespace HR600.Tests
{
    public class HR600AlgorithmTests
    {
        #region helpers

        private static IplImage Gray(int width, int height, double value)
        {
            var image = new IplImage(width, height, BitDepth.U8, 1);
            image.Set(new CvScalar(value));
            return image;
        }

        private static IplImage Color(int width, int height, double value)
        {
            var image = new IplImage(width, height, BitDepth.U8, 3);
            image.Set(CvScalar.ScalarAll(value));
            return image;
        }

        private static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "hr600-alg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir + Path.DirectorySeparatorChar;
        }

        private static double Px(IplImage image, int x, int y, int channel = 0)
        {
            return image.Get2D(y, x)[channel];
        }


        private static IplImage Shifted(IplImage source, double dx, double dy)
        {
            var shifted = new IplImage(source.Size, source.Depth, source.NChannels);
            var matrix = new CvMat(2, 3, MatrixType.F64C1);
            matrix.SetReal2D(0, 0, 1);
            matrix.SetReal2D(1, 1, 1);
            matrix.SetReal2D(0, 2, dx);
            matrix.SetReal2D(1, 2, dy);
            Cv.WarpAffine(source, shifted, matrix);
            return shifted;
        }

        private static IplImage ToColor(IplImage gray)
        {
            var color = new IplImage(gray.Size, BitDepth.U8, 3);
            gray.CvtColor(color, ColorConversion.GrayToBgr);
            return color;
        }

        /// <summary>A 200x200 colour image of a square component with five bright pins on each side.</summary>
        private static IplImage QuadComponent()
        {
            var image = Gray(200, 200, 20);
            image.Rectangle(new CvRect(60, 60, 80, 80), new CvScalar(50), -1);
            for (int i = 0; i < 5; i++)
            {
                int p = 68 + i * 14;
                image.Rectangle(new CvRect(p, 48, 6, 12), new CvScalar(220), -1);
                image.Rectangle(new CvRect(p, 140, 6, 12), new CvScalar(220), -1);
                image.Rectangle(new CvRect(48, p, 12, 6), new CvScalar(220), -1);
                image.Rectangle(new CvRect(140, p, 12, 6), new CvScalar(220), -1);
            }
            return ToColor(image);
        }

        private static IplImage ComponentMask()
        {
            var mask = Gray(200, 200, 0);
            mask.Rectangle(new CvRect(30, 30, 140, 140), new CvScalar(255), -1);
            return mask;
        }

        /// <summary>A 320x240 component: bright body with a dark inlay and a bright dot, its top left corner at (x, y).</summary>
        private static IplImage ComponentPattern(int x, int y)
        {
            var image = Gray(320, 240, 30);
            image.Rectangle(new CvRect(x, y, 120, 72), new CvScalar(200), -1);
            image.Rectangle(new CvRect(x + 15, y + 15, 30, 24), new CvScalar(90), -1);
            image.Circle(x + 90, y + 48, 12, new CvScalar(250), -1);
            return ToColor(image);
        }

        /// <summary>A 320x240 board: dark marks on a bright surface.</summary>
        private static IplImage BoardPattern()
        {
            var image = Color(320, 240, 200);
            image.Rectangle(new CvRect(100, 60, 60, 30), CvScalar.ScalarAll(40), -1);
            image.Circle(200, 150, 15, CvScalar.ScalarAll(60), -1);
            image.Rectangle(new CvRect(110, 140, 20, 40), CvScalar.ScalarAll(90), -1);
            return image;
        }

        #endregion

        #region framework base

        [Fact]
        public void ExecuteMarksSuccessAndAFailingRunAsError()
        {
            var invert = new InvertImageAlgorithm();
            Assert.Equal(typeof(InvertImageAlgorithm).ToString(), invert.Name);
            invert.Parameters.Activated = true;
            invert.InputImage = Gray(8, 8, 200);
            invert.Execute();
            Assert.Equal(AlgorithmResults.Success, invert.Result);

            // No input image: the exception inside OnExecute ends the run as Error, not as a throw.
            invert.InputImage = null;
            invert.Execute();
            Assert.Equal(AlgorithmResults.Error, invert.Result);
            Assert.False(invert.Running);
        }

        [Fact]
        public void InactiveAlgorithmDoesNotRun()
        {
            var invert = new InvertImageAlgorithm { Active = false };
            invert.Parameters.Activated = true;
            invert.InputImage = Gray(8, 8, 200);
            invert.Execute();
            Assert.Equal(AlgorithmResults.None, invert.Result);
            Assert.Null(invert.OutputImage);
        }

        [Fact]
        public void ParametersAreReachableByNameForSavingAndLoading()
        {
            Algorithm algorithm = new FindPickerAlgorithm();
            var dictionary = algorithm.Parameters.ParameterDictionary;
            Assert.Equal(47.0, dictionary[FindPickerAlgorithm.ParameterNames.Diameter]);

            dictionary[FindPickerAlgorithm.ParameterNames.Diameter] = 30.0;
            Assert.Equal(30.0, ((FindPickerAlgorithm)algorithm).Parameters.Diameter);
        }

        [Fact]
        public void ValueTypeDataItemsStartWithTheirDefault()
        {
            var item = new DataItem(typeof(float));
            Assert.Equal(0f, item.Item);
            Assert.Null(new DataItem(typeof(IplImage)).Item);
        }

        #endregion

        #region fiducials and picker

        [Fact]
        public void FindFiducialLocatesTheCircleCenterInEachRoi()
        {
            var fiducial = new FindFiducialAlgorithm();
            fiducial.Parameters.MinArea = 50;
            fiducial.Parameters.MaxArea = 500;
            fiducial.Parameters.MinRadius = 10;
            fiducial.Parameters.MaxRadius = 25;
            var image = Color(120, 100, 20);
            image.Circle(40, 55, 8, CvScalar.ScalarAll(230), -1);
            fiducial.InputImage = image;
            fiducial.InputRoi = new Collection<CvRect?> { new CvRect(20, 30, 50, 50), null, new CvRect(80, 5, 30, 30) };
            fiducial.Execute();

            var centers = fiducial.OutputCenters;
            Assert.Equal(3, centers.Count);
            Assert.InRange(centers[0].Value.X, 39f, 41f);
            Assert.InRange(centers[0].Value.Y, 54f, 56f);
            Assert.Null(centers[1]);
            Assert.Null(centers[2]);
            Assert.Equal(3, fiducial.OutputDisplayImage.NChannels);
        }

        [Fact]
        public void FindFiducialSkipsExcludedRois()
        {
            var fiducial = new FindFiducialAlgorithm();
            fiducial.Parameters.ExcludeRoi = new Collection<int> { 0 };
            fiducial.InputImage = Gray(60, 60, 0);
            fiducial.InputRoi = new Collection<CvRect?> { new CvRect(0, 0, 30, 30), null };
            fiducial.Execute();
            Assert.Single(fiducial.OutputCenters);
        }

        [Fact]
        public void GenerateFiducialRoiPlacesTenRoisPerSide()
        {
            var generate = new GenerateFiducialRoiAlgorithm();
            generate.InputTopLeftCorner = new CvPoint(100, 100);
            generate.InputBottomRightCorner = new CvPoint(1100, 800);
            generate.InputRoiRectangleSize = new CvSize(40, 40);
            generate.Execute();

            var rois = generate.OutputRoi;
            Assert.Equal(40, rois.Count);
            Assert.Equal(new CvRect(1080, 80, 40, 40), rois[0].Value);    // top edge starts at the right corner
            Assert.Equal(new CvRect(80, 80, 40, 40), rois[10].Value);     // left edge starts at the top left corner
            Assert.Equal(new CvRect(80, 780, 40, 40), rois[20].Value);    // bottom edge starts at the bottom left corner
            Assert.Equal(new CvRect(1080, 780, 40, 40), rois[30].Value);  // right edge starts at the bottom right corner
        }

        [Fact]
        public void GenerateFiducialRoiExcludesShiftsAndClips()
        {
            var generate = new GenerateFiducialRoiAlgorithm();
            generate.Parameters.ExcludeRoi = new Collection<int> { 1, 2 };
            generate.Parameters.Translation = new CvPoint(5, 0);
            generate.Parameters.Border = new CvRect(0, 0, 1100, 1000);
            generate.InputTopLeftCorner = new CvPoint(100, 100);
            generate.InputBottomRightCorner = new CvPoint(1100, 800);
            generate.InputRoiRectangleSize = new CvSize(40, 40);
            generate.Execute();

            var rois = generate.OutputRoi;
            Assert.Equal(38, rois.Count);
            // Shifted to x 1085 and cut at the border's right edge 1100.
            Assert.Equal(new CvRect(1085, 80, 15, 40), rois[0].Value);
        }

        [Fact]
        public void RenderFiducialRoiDrawsTheRoisOnAColorCopy()
        {
            var render = new RenderFiducialRoiAlgorithm();
            var gray = Gray(60, 60, 50);
            render.InputImage = gray;
            render.InputRoi = new Collection<CvRect?> { new CvRect(10, 10, 30, 30), null };
            render.Execute();

            var overlay = render.OutputOverlayImage;
            Assert.Equal(3, overlay.NChannels);
            Assert.Equal(new[] { 16.0, 92.0, 192.0 }, new[] { Px(overlay, 10, 20, 0), Px(overlay, 10, 20, 1), Px(overlay, 10, 20, 2) });
            Assert.Equal(50, Px(overlay, 25, 25));
            Assert.Equal(50, Px(gray, 10, 20));
        }

        [Fact]
        public void RenderFiducialRoiRejectsFourChannelImages()
        {
            var render = new RenderFiducialRoiAlgorithm();
            render.InputImage = new IplImage(10, 10, BitDepth.U8, 4);
            render.InputRoi = new Collection<CvRect?>();
            render.Execute();
            Assert.Equal(AlgorithmResults.Error, render.Result);
        }

        [Fact]
        public void FindPickerFindsTheDarkCircleOfTheGivenDiameter()
        {
            var picker = new FindPickerAlgorithm();
            var image = Color(200, 160, 200);
            image.Circle(120, 90, 23, CvScalar.ScalarAll(30), -1);
            image.Rectangle(new CvRect(10, 10, 20, 60), CvScalar.ScalarAll(30), -1);
            picker.InputImage = image;
            picker.Execute();

            Assert.InRange(picker.OutputPickerPosition.X, 119f, 121f);
            Assert.InRange(picker.OutputPickerPosition.Y, 89f, 91f);
            // The red ellipse is drawn on a copy, the input stays as it was.
            Assert.Equal(255, Px(picker.OutputOverlayImage, 120, 67, 2));
            Assert.Equal(30, Px(image, 120, 67, 2));
        }

        [Fact]
        public void FindPickerReportsMinusOneWithoutAMatchingCircle()
        {
            var picker = new FindPickerAlgorithm();
            var image = Color(200, 160, 200);
            image.Circle(100, 80, 10, CvScalar.ScalarAll(30), -1);   // too small
            picker.InputImage = image;
            picker.Execute();
            Assert.Equal(new CvPoint2D32f(-1, -1), picker.OutputPickerPosition);
        }

        #endregion

        #region best image

        private static List<IplImage> FlatCheckerAndStripes()
        {
            var flat = Gray(64, 64, 120);
            var checker = Gray(64, 64, 40);
            var stripes = Gray(64, 64, 110);
            for (int y = 0; y < 64; y += 4)
            {
                for (int x = (y / 4) % 2 * 4; x < 64; x += 8)
                {
                    checker.Rectangle(new CvRect(x, y, 4, 4), new CvScalar(220), -1);
                }
                stripes.Rectangle(new CvRect(0, y, 64, 2), new CvScalar(130), -1);
            }
            return new List<IplImage> { flat, checker, stripes };
        }

        [Fact]
        public void FindBestContrastImageChoosesTheImageWithTheMostContrastInTheRoi()
        {
            var best = new FindBestContrastImageAlgorithm { SaveTestImages = false };
            var images = FlatCheckerAndStripes();
            best.InputImages = images;
            best.InputRoi = new CvBox2D(new CvPoint2D32f(32, 32), new CvSize2D32f(60, 60), 0);
            best.InputTemplateIdx = -1;
            best.Execute();

            Assert.Equal(1, best.OutputBestImageIndex);
            Assert.Same(images[1], best.OutputBestImage);
            Assert.Equal(1 + best.Parameters.StartLightValue, best.OutputBestLightValue);
            Assert.Equal(0, best.OutputContrasts[0], 6);
            Assert.True(best.OutputContrasts[1] > best.OutputContrasts[2]);
        }

        [Fact]
        public void FindBestContrastImageRules()
        {
            // Selecting inverted: the image whose fullest histogram bin is lowest wins.
            var inverted = new FindBestContrastImageAlgorithm { SaveTestImages = false };
            inverted.Parameters.SelectInverted = true;
            inverted.InputImages = FlatCheckerAndStripes();
            inverted.InputTemplateIdx = -1;
            inverted.Execute();
            Assert.Equal(1, inverted.OutputBestImageIndex);

            // A template index overrides the choice.
            var template = new FindBestContrastImageAlgorithm { SaveTestImages = false };
            var images = FlatCheckerAndStripes();
            template.InputImages = images;
            template.InputRoi = new CvBox2D(new CvPoint2D32f(32, 32), new CvSize2D32f(60, 60), 0);
            template.InputTemplateIdx = 2;
            template.Execute();
            Assert.Same(images[2], template.OutputBestImage);
            Assert.Equal(0, template.OutputBestLightValue);

            // One image is the best one, no list is an error.
            var single = new FindBestContrastImageAlgorithm { SaveTestImages = false };
            single.InputImages = new List<IplImage> { Gray(8, 8, 1) };
            single.Execute();
            Assert.Equal(0, single.OutputBestImageIndex);
            single.InputImages = new List<IplImage>();
            single.Execute();
            Assert.Equal(AlgorithmResults.Error, single.Result);

            single.Parameters.StartLightValue = 8;
            single.Parameters.EndLightValue = 12;
            Assert.Equal(8, single.GetBestVisualizationLightning());
        }

        #endregion

        #region pin detection by regions

        [Fact]
        public void RegionPinDetectionFindsTheBrightPinsAndTheComponentBox()
        {
            var detection = new FindPinModelAlgorithmRegion();
            detection.Parameters.MinThreshold = 200;
            var image = Gray(120, 100, 30);
            foreach (var corner in new[] { new CvPoint(20, 20), new CvPoint(80, 20), new CvPoint(20, 60), new CvPoint(80, 60) })
            {
                image.Rectangle(new CvRect(corner.X, corner.Y, 15, 15), new CvScalar(250), -1);
            }
            image.Rectangle(new CvRect(50, 45, 5, 5), new CvScalar(250), -1);      // too small for a pin
            image.Rectangle(new CvRect(100, 80, 15, 15), new CvScalar(250), -1);   // outside the mask
            var mask = Gray(120, 100, 0);
            mask.Rectangle(new CvRect(0, 0, 100, 80), new CvScalar(255), -1);
            detection.InputImage = image;
            detection.InputMask = mask;
            detection.InputRoi = new CvRect(0, 0, 120, 100);
            detection.Execute();

            Assert.True(detection.OutputSuccess);
            Assert.Equal(4, detection.OutputNumberOfPins);
            Assert.Contains(detection.OutputPinPositions, p => Math.Abs(p.X - 27) < 0.01 && Math.Abs(p.Y - 27) < 0.01);
            var box = detection.OutputCompBox;
            Assert.InRange(box.Center.X, 56.9f, 57.1f);
            Assert.InRange(box.Center.Y, 46.9f, 47.1f);
            Assert.Equal(new[] { 54f, 74f }, new[] { box.Size.Width, box.Size.Height }.OrderBy(v => v).Select(v => (float)Math.Round(v)).ToArray());
            // The united pin region is drawn into the overlay, the rejected blobs are not.
            Assert.Equal(255, Px(detection.OutputOverlayImage, 25, 25));
            Assert.Equal(0, Px(detection.OutputOverlayImage, 52, 47));
            // Small boxes are scaled up to the minimum size for the shift calculation.
            Assert.True(detection.OutputComponentOBBScaled.Size.Width >= 200f - 0.01f);
        }

        [Fact]
        public void RegionPinDetectionRules()
        {
            var detection = new FindPinModelAlgorithmRegion();
            detection.Parameters.MinThreshold = 200;
            detection.Parameters.MinAllPinArea = 1000;
            detection.Parameters.MaxPinCount = 3;
            var image = Gray(100, 100, 0);
            image.Rectangle(new CvRect(10, 10, 15, 15), new CvScalar(250), -1);
            image.Rectangle(new CvRect(60, 60, 15, 15), new CvScalar(250), -1);
            detection.InputImage = image;
            detection.InputMask = Gray(100, 100, 255);
            // Only the first pin's centre lies inside the ROI.
            detection.InputRoi = new CvRect(0, 0, 50, 50);
            detection.Execute();

            Assert.Equal(1, detection.OutputNumberOfPins);
            Assert.False(detection.OutputSuccess);          // 225 pixels are below MinAllPinArea
            Assert.True(detection.OutputIsSmallComponent);  // fewer pins than MaxPinCount
        }

        [Fact]
        public void SegmentImageKeepsConnectedRegionsAboveTheMinimumArea()
        {
            var image = Gray(40, 40, 0);
            image.Rectangle(new CvRect(2, 2, 6, 6), new CvScalar(100), -1);     // 36 pixels
            image.Rectangle(new CvRect(8, 8, 6, 6), new CvScalar(100), -1);     // touches the first at a corner only
            image.Rectangle(new CvRect(20, 20, 10, 10), new CvScalar(100), -1); // 100 pixels
            image.Rectangle(new CvRect(32, 2, 6, 6), new CvScalar(250), -1);    // outside [50, 150]

            var segmented = new MatchWithForeknowledgeSubAlgorithm().SegmentImage(image, 50, 150, 40);

            Assert.Equal(255, Px(segmented, 25, 25));
            Assert.Equal(0, Px(segmented, 4, 4));   // corner neighbours are separate regions of 36 each
            Assert.Equal(0, Px(segmented, 34, 4));
            Assert.Equal(1, segmented.NChannels);
        }

        #endregion

        #region calibration

        [Fact]
        public void UndistortionRemapsWithThePolynomialModel()
        {
            var undistortion = new UndistortionAlgorithm();
            undistortion.SetImageDimensions(32, 24);
            undistortion.Parameters.DistortionModel = UndistortionAlgorithm.DistortionModelType.Polynomial;
            var coefficientsX = new CvMat(3, 1, MatrixType.F64C1);
            coefficientsX.SetReal1D(0, 2);
            coefficientsX.SetReal1D(1, 1);
            var coefficientsY = new CvMat(3, 1, MatrixType.F64C1);
            coefficientsY.SetReal1D(2, 1);
            undistortion.Parameters.PolynomialCoefficientsX = coefficientsX;
            undistortion.Parameters.PolynomialCoefficientsY = coefficientsY;
            var image = Gray(32, 24, 0);
            image.Set2D(10, 12, new CvScalar(200));
            undistortion.InputDistortedImage = image;
            undistortion.Execute();

            // x' = 2 + x: the content moves two pixels to the left.
            Assert.Equal(200, Px(undistortion.OutputUndistortedImage, 10, 10));
            Assert.Equal(0, Px(undistortion.OutputUndistortedImage, 12, 10));
            Assert.False(undistortion.Parameters.ParametersHaveChanged);
        }

        [Fact]
        public void UndistortionRemapsWithTheParametricModel()
        {
            // Focal length 100, centre (16, 12), k1 0.1: OpenCV fills the maps, the centre stays.
            var undistortion = new UndistortionAlgorithm();
            undistortion.SetImageDimensions(32, 24);
            undistortion.Parameters.DistortionModel = UndistortionAlgorithm.DistortionModelType.Parametric;
            undistortion.Parameters.IntrinsicMatrix = new CvMat(3, 3, MatrixType.F64C1, new double[] { 100, 0, 16, 0, 100, 12, 0, 0, 1 });
            undistortion.Parameters.DistortionCoeffs = new CvMat(1, 4, MatrixType.F64C1, new double[] { 0.1, 0, 0, 0 });
            var image = Gray(32, 24, 50);
            undistortion.InputDistortedImage = image;
            undistortion.Execute();

            Assert.Equal(50, Px(undistortion.OutputUndistortedImage, 16, 12));
            Assert.Equal(32, undistortion.OutputUndistortedImage.Width);
        }

        [Fact]
        public void UndistortionKappaRules()
        {
            // Kappa 0 is the identity: a copy of the input comes out.
            var undistortion = new UndistortionAlgorithm();
            var image = Gray(16, 16, 7);
            undistortion.InputDistortedImage = image;
            undistortion.Execute();
            Assert.NotSame(image, undistortion.OutputUndistortedImage);
            Assert.Equal(7, Px(undistortion.OutputUndistortedImage, 3, 3));

            // DistortPoint and UndistortPoint are inverse to each other.
            var point = new CvPoint2D64f(900, 100);
            var distorted = UndistortionAlgorithm.DistortPoint(point, 2e-7, 640, 512);
            var back = UndistortionAlgorithm.UndistortPoint(distorted, 2e-7, 640, 512);
            Assert.Equal(900, back.X, 6);
            Assert.Equal(100, back.Y, 6);
            Assert.NotEqual(900, distorted.X, 1);
        }

        private static CvPoint2D64f[][] DistortedGridLines(double kappa, int count)
        {
            var lines = new List<CvPoint2D64f[]>();
            for (int i = 0; i < count; i++)
            {
                double y = 100 + i * 800.0 / (count - 1);
                lines.Add(Enumerable.Range(0, 10)
                    .Select(j => UndistortionAlgorithm.DistortPoint(new CvPoint2D64f(100 + j * 120, y), kappa, 640, 512))
                    .ToArray());
            }
            return lines.ToArray();
        }

        [Fact]
        public void KappaEstimationRecoversTheKappaOfDistortedStraightLines()
        {
            var kappa = new KappaEstimationAlgorithm { TestImagePath = TempDir() };
            kappa.Parameters.DistortionCenterSearchWidth = 0;   // fit at the image centre only
            kappa.InputLines = DistortedGridLines(3e-7, 9);
            kappa.Execute();

            Assert.True(kappa.OutputAlgorithmSucceeded);
            Assert.InRange(kappa.OutputKappa, 2.9e-7, 3.1e-7);
            Assert.Equal(640, kappa.OutputDistortionCenterX);
            Assert.True(kappa.MeanDistance < 0.05);
            Assert.True(File.Exists(kappa.TestImagePath + "undistortedLines.png"));
        }

        [Fact]
        public void KappaEstimationNeedsEnoughLinesWithEnoughPointsInTheImage()
        {
            var kappa = new KappaEstimationAlgorithm { TestImagePath = TempDir() };
            var lines = DistortedGridLines(3e-7, 8);
            // Points outside the image are dropped, so this line falls below eight points.
            lines[0] = lines[0].Select((p, i) => i < 3 ? new CvPoint2D64f(-5, p.Y) : p).ToArray();
            kappa.InputLines = lines;
            kappa.Execute();

            Assert.False(kappa.OutputAlgorithmSucceeded);
            Assert.Equal(0.0, kappa.OutputKappa);
            Assert.Equal(512, kappa.OutputDistortionCenterY);
        }

        private static List<CvPoint2D64f> GridPoints()
        {
            return (from x in Enumerable.Range(0, 5) from y in Enumerable.Range(0, 5) select new CvPoint2D64f(x * 7, y * 7)).ToList();
        }

        [Fact]
        public void TransformationMatrixFitsTheQuadraticMapping()
        {
            var transformation = new CalculateTransformationMatrixAlgorithm();
            transformation.SetImageDimensions(32, 32);
            var points = GridPoints();
            transformation.InputPoints = points;
            transformation.InputWorldPoints = points.Select(p => new CvPoint2D64f(10 + 0.5 * p.X + 0.01 * p.X * p.X, -3 + 2 * p.Y)).ToList();
            transformation.Execute();

            Assert.True(transformation.OutputSuccess);
            Assert.Equal(6, transformation.OutputPolynomialCoefficientsX.Rows);
            Assert.Equal(10, transformation.OutputPolynomialCoefficientsX.GetReal1D(0), 4);
            Assert.Equal(0.01, transformation.OutputPolynomialCoefficientsX.GetReal1D(3), 6);
            Assert.Equal(2, transformation.OutputPolynomialCoefficientsY.GetReal1D(2), 4);
            var mapped = transformation.TransformPoint(new CvPoint2D64f(10, 10));
            Assert.Equal(16, mapped.X, 3);
            Assert.Equal(17, mapped.Y, 3);
        }

        [Fact]
        public void TransformationMatrixRules()
        {
            // The linear model cannot follow a quadratic mapping: the reprojection error fails it.
            var linear = new CalculateTransformationMatrixAlgorithm { UseLinearModel = true };
            linear.SetImageDimensions(8, 8);
            var points = GridPoints();
            linear.InputPoints = points;
            linear.InputWorldPoints = points.Select(p => new CvPoint2D64f(0.2 * p.X * p.X, p.Y)).ToList();
            linear.Execute();
            Assert.Equal(3, linear.OutputPolynomialCoefficientsX.Rows);
            Assert.False(linear.OutputSuccess);

            // Lists of different length: nothing is computed.
            var mismatched = new CalculateTransformationMatrixAlgorithm();
            mismatched.InputPoints = points;
            mismatched.InputWorldPoints = points.Take(3).ToList();
            mismatched.Execute();
            Assert.Null(mismatched.OutputPolynomialCoefficientsX);
        }

        private static ImageToMotorConversionAlgorithm CalibratedImageToMotor()
        {
            var conversion = new ImageToMotorConversionAlgorithm();
            conversion.InitTriangleMeshes();
            // Corner order: top left, bottom left, bottom right, top right.
            var corners = new[] { new CvPoint2D32f(0, 0), new CvPoint2D32f(0, 100), new CvPoint2D32f(100, 100), new CvPoint2D32f(100, 0) };
            for (int i = 0; i < 4; i++)
            {
                conversion.SetTriangleEntries2(i, corners[i], new CvPoint2D32f(10 * corners[i].X + 1000, 20 * corners[i].Y + 5000));
            }
            return conversion;
        }

        [Fact]
        public void ImageToMotorConversionInterpolatesInTheCalibratedTriangles()
        {
            var conversion = CalibratedImageToMotor();
            conversion.InputPoint = new CvPoint2D32f(30, 60);
            conversion.Execute();
            Assert.Equal(new CvPoint(1300, 6200), conversion.OutputMotorPosition);

            conversion.InputPoint = new CvPoint2D32f(80, 10);
            conversion.Execute();
            Assert.Equal(new CvPoint(1800, 5200), conversion.OutputMotorPosition);
        }

        [Fact]
        public void ImageToMotorConversionRules()
        {
            // Far outside both triangles: the conversion fails with (0,0).
            var conversion = CalibratedImageToMotor();
            conversion.InputPoint = new CvPoint2D32f(500, 500);
            conversion.Execute();
            Assert.Equal(new CvPoint(0, 0), conversion.OutputMotorPosition);

            // Written triangles load back and give the picker scale (motor units per pixel).
            conversion.SavePath = TempDir();
            Directory.CreateDirectory(conversion.SavePath + "ImageToMotor");
            conversion.WriteTrianglesToFile();
            var loaded = new ImageToMotorConversionAlgorithm { SavePath = conversion.SavePath };
            Assert.Equal(0.0, loaded.CalculatePickerOnGlassScale());
            loaded.LoadTrianglesFromFile();
            Assert.True(loaded.AlreadyCalibrated);
            loaded.InputPoint = new CvPoint2D32f(30, 60);
            loaded.Execute();
            Assert.Equal(new CvPoint(1300, 6200), loaded.OutputMotorPosition);
            Assert.Equal(20.0, loaded.CalculatePickerOnGlassScale(), 6);

            var missing = new ImageToMotorConversionAlgorithm { SavePath = TempDir() };
            missing.LoadTrianglesFromFile();
            Assert.False(missing.AlreadyCalibrated);
        }

        #endregion

        #region templates

        private static TemplateParameters LoadTemplateParameters(string dir, string name)
        {
            // The algorithms append "\\name" to the directory; on Linux that is part of the file name.
            var written = new DirectoryInfo(dir).FullName + "\\" + name;
            var copy = Path.Combine(dir, "copy-" + name);
            File.Copy(written, copy);
            var stored = new TemplateParameters();
            stored.Load(copy);
            return stored;
        }

        [Fact]
        public void CreateCompTemplateCutsAndStoresTheComponentWindow()
        {
            var dir = TempDir();
            var create = new CreateCompTemplateAlgorithm();
            var image = Gray(200, 200, 10);
            image.Rectangle(new CvRect(80, 90, 40, 20), new CvScalar(200), -1);
            create.InputSavePath = dir;
            create.InputComponentImage = image;
            create.OriginalComponentImage = image.Clone();
            create.InputBox = new CvBox2D(new CvPoint2D32f(100, 100), new CvSize2D32f(40, 30), 0);
            create.InputLightIdx = 3;
            create.Execute();

            // Diagonal 50 grown by 1.2 to 60, centred on the box.
            var template = create.OutputComponentTemplate;
            Assert.Equal(60, template.Width);
            Assert.Equal(200, Px(template, 30, 30));
            var stored = LoadTemplateParameters(dir, "componentTemplate.xml");
            Assert.Equal(new[] { 70, 70, 60, 60, 3 }, new[] { stored.X, stored.Y, stored.Width, stored.Height, stored.LightIdx });
        }

        [Fact]
        public void CreateCompTemplateClipsTheWindowAtTheImageEdge()
        {
            var dir = TempDir();
            var create = new CreateCompTemplateAlgorithm();
            var image = Gray(200, 200, 10);
            create.InputSavePath = dir;
            create.InputComponentImage = image;
            create.OriginalComponentImage = image.Clone();
            create.InputBox = new CvBox2D(new CvPoint2D32f(180, 180), new CvSize2D32f(40, 30), 0);
            create.InputLightIdx = 1;
            create.Execute();

            // The 60 px window starts at (150, 150); only 50 px are left to each edge.
            Assert.Equal(AlgorithmResults.Success, create.Result);
            Assert.Equal(50, create.OutputComponentTemplate.Width);
            var stored = LoadTemplateParameters(dir, "componentTemplate.xml");
            Assert.Equal(new[] { 150, 150, 50, 50 }, new[] { stored.X, stored.Y, stored.Width, stored.Height });
        }

        [Fact]
        public void CreateTargetTemplateLimitsGrowthAndClipsToTheImage()
        {
            var dir = TempDir();
            var create = new CreateTargetTemplateAlgorithm();
            create.InputSavePath = dir;
            create.InputTargetImage = Gray(500, 400, 10);
            create.InputComponentWidth = 400;
            create.InputComponentHeight = 300;
            create.InputLightIndex = 1;
            create.Execute();

            // Diagonal 500 may grow by at most 80; the window then reaches the image edges.
            var stored = LoadTemplateParameters(dir, "targetTemplate.xml");
            Assert.Equal(new[] { 0, 0, 490, 390, 1 }, new[] { stored.X, stored.Y, stored.Width, stored.Height, stored.LightIdx });
        }

        #endregion

        #region pins: statistical detection, pad rows, component roi

        private static StatisticalPinDetectionAlgorithm DetectQuadComponent()
        {
            var detection = new StatisticalPinDetectionAlgorithm { SaveTestImages = false };
            detection.InputImage = QuadComponent();
            detection.InputMask = ComponentMask();
            detection.InputTargetImage = detection.InputImage;
            detection.Execute();
            return detection;
        }

        [Fact]
        public void StatisticalPinDetectionCountsThePinsOfEachSide()
        {
            var detection = DetectQuadComponent();

            Assert.Equal(AlgorithmResults.Success, detection.Result);
            Assert.Equal(new[] { 5, 5, 5, 5 }, new[] { detection.OutputNrOfPinsSide1, detection.OutputNrOfPinsSide2, detection.OutputNrOfPinsSide3, detection.OutputNrOfPinsSide4 });
            Assert.Equal(20, detection.OutputComponentPinCenters.Count);
            Assert.Contains(detection.OutputComponentPinCenters, p => Math.Abs(p.X - 70.5) < 0.1 && Math.Abs(p.Y - 53.5) < 0.1);
            var box = detection.OutputComponentOBB;
            Assert.InRange(box.Center.X, 99f, 100f);
            Assert.InRange(box.Size.Width, 103f, 107f);
            Assert.Equal(3, detection.OutputOverlay.NChannels);
        }

        [Fact]
        public void StatisticalPinDetectionUsesTheRegionAlgorithmForAlternativeSegmentation()
        {
            var detection = new StatisticalPinDetectionAlgorithm { SaveTestImages = false };
            detection.ComponentParameters.UseAlternativeSegmentation = true;
            detection.DetectPinRegionAlgo = new FindPinModelAlgorithmRegion();
            detection.DetectPinRegionAlgo.Parameters.MinThreshold = 200;
            detection.DetectPinRegionAlgo.Parameters.MinArea = 50;
            detection.InputImage = QuadComponent();
            detection.InputMask = ComponentMask();
            detection.Execute();

            // Only side 1 gets a count on this path: all pins found as regions.
            Assert.Equal(20, detection.OutputNrOfPinsSide1);
            Assert.Equal(0, detection.OutputNrOfPinsSide2);
            Assert.Equal(20, detection.OutputComponentPinCenters.Count);
            Assert.Equal(detection.DetectPinRegionAlgo.OutputCompBox.Size.Width, detection.OutputLength1);

            Assert.Equal(StatisticalPinDetectionAlgorithm.ChipCarrierType.Kleinbauteil, StatisticalPinDetectionAlgorithm.GetComponentTypeByName("Kleinbauteil"));
            Assert.Equal(StatisticalPinDetectionAlgorithm.ChipCarrierType.Unidentified, StatisticalPinDetectionAlgorithm.GetComponentTypeByName("qfp"));
        }

        [Fact]
        public void PadRowAnalysisRefinesThePositionOnThePads()
        {
            var detection = DetectQuadComponent();
            var pads = new PadRowAnalysisAlgorithm { SaveTestImages = false };
            pads.InputTargetImage = Shifted(detection.InputImage, 6, -4);
            pads.InputComponentOBB = detection.OutputComponentOBB;
            pads.InputTranslationX = 4;
            pads.InputTranslationY = -2;
            pads.InputPinCenters = detection.OutputComponentPinCenters;
            pads.InputPinOverlay = detection.OutputOverlay;
            pads.Execute();

            Assert.Equal(6f, pads.OutputTranslationX, 1);
            Assert.Equal(-4f, pads.OutputTranslationY, 1);
            Assert.Equal(0.0, pads.OutputRotation, 2);

            // Without iterations the given position is handed through.
            pads.Parameters.NumberOfAnalysisIterations = 0;
            pads.InputTranslationX = 1;
            pads.Execute();
            Assert.Equal(1f, pads.OutputTranslationX);
        }

        [Fact]
        public void CreateComponentRoiUsesTheFiducialRectangleAsMask()
        {
            var roi = new CreateComponentRoiAlgorithm { TestImagePath = TempDir() };
            roi.SetImageDimensions(200, 160);
            roi.InitFiducialRoiAndBlackHole(new CvPoint2D64f(20, 10), new CvPoint2D64f(180, 150));
            roi.Execute();

            // The fiducial corners shrunk by the border of 8; the mask by another 30.
            Assert.Equal(new CvRect(28, 18, 144, 124), roi.OutputFiducialRoi);
            Assert.Equal(1, Px(roi.OutputMask, 58, 48));
            Assert.Equal(0, Px(roi.OutputMask, 57, 48));
            Assert.Equal(0, Px(roi.OutputMask, 142, 112));
            Assert.Equal(new[] { 100, 80 }, new[] { roi.BlackHoleCenterX, roi.BlackHoleCenterY });
            Assert.Equal(255, Px(roi.OutputResultImage, 28, 50, 2));
        }

        #endregion

        #region positioning: matching and image shift

        [Fact]
        public void MatchTemplateDownscaledFindsTheComponentOffset()
        {
            var match = new MatchTemplateDownscaledAlgorithm();
            match.Parameters.RotationTolerance = 2;
            match.InputComponentImage = ComponentPattern(100, 84);
            match.InputTargetImage = ComponentPattern(108, 80);
            match.InputComponentOBB = new CvBox2D(new CvPoint2D32f(160, 120), new CvSize2D32f(120, 72), 0);
            match.Execute();

            // The search runs on images reduced by 4, so the offset comes in steps of 4 pixels.
            Assert.Equal(8f, match.OutputTranslationX);
            Assert.Equal(-4f, match.OutputTranslationY);
            Assert.Equal(0f, match.OutputRotation);
        }

        [Fact]
        public void MatchTemplateExtended2PlacesThePinOverlayOnTheTarget()
        {
            var detection = DetectQuadComponent();
            var match = new MatchTemplateExtendedAlgorithm2();
            match.TestImagePath = TempDir();
            match.Parameters.RotationToleranceRough = 2;
            match.Parameters.RotationToleranceAccurate = 0.5f;
            match.Parameters.RotationStepAccurate = 0.5f;
            match.ComponentParameters.NumberOfBestLocationsPerImage = 1;
            match.ComponentParameters.NumberOfBestMatchesToRecheck = 1;
            match.TargetRoi = new CvRect(1, 1, 198, 198);
            match.InputComponentImage = detection.OutputOverlay;
            match.InputComponentOBB = detection.OutputComponentOBB;
            match.InputTargetImage = Shifted(detection.InputImage, 10, -7);
            match.Execute();

            Assert.Equal(10f, match.OutputTranslationX, 1);
            Assert.Equal(-7f, match.OutputTranslationY, 1);
            Assert.Equal(0f, match.OutputRotation, 1);
            Assert.True(match.OutputCorrelation > 0);
        }

        [Fact]
        public void MatchWithForeknowledgeCombinesComponentAndBoardTemplates()
        {
            var dir = TempDir().TrimEnd(Path.DirectorySeparatorChar);
            var component = ComponentPattern(100, 84);
            var board = BoardPattern();
            new CreateCompTemplateAlgorithm
            {
                InputSavePath = dir, InputComponentImage = component.Clone(), OriginalComponentImage = component.Clone(),
                InputBox = new CvBox2D(new CvPoint2D32f(160, 120), new CvSize2D32f(120, 72), 0)
            }.Execute();
            new CreateTargetTemplateAlgorithm { InputSavePath = dir, InputTargetImage = board.Clone(), InputComponentWidth = 120, InputComponentHeight = 72 }.Execute();
            // The settings are written to "<dir>\name" and read back as a URI, which turns the backslash into a separator;
            // without MONO_IOMAP the written file keeps the backslash in its name.
            foreach (var name in new[] { "componentTemplate.xml", "targetTemplate.xml" })
            {
                if (!File.Exists(Path.Combine(dir, name)))
                {
                    File.Copy(dir + "\\" + name, Path.Combine(dir, name));
                }
            }

            var match = new MatchWithForeknowledgeSubAlgorithm { SaveTestImages = false };
            match.Parameters.ComponentRotationTolerance = 2;
            match.Parameters.ComponentRotationToleranceStep = 1;
            match.Parameters.BoardRotationTolerance = 2;
            match.Parameters.BoardRotationToleranceStep = 1;
            match.InputTemplatePath = dir;
            match.InputComponentSearchImage = Shifted(component, 4, 3);
            match.InputTargetSearchImage = Shifted(board, -6, 5);
            match.InputFiducialRoi = new CvRect(1, 1, 318, 238);
            match.Execute();

            // Board moved by (-6, 5), component by (4, 3): the component must move by the difference.
            Assert.Equal(AlgorithmResults.Success, match.Result);
            Assert.Equal(-10f, match.OutputTranslationX, 1);
            Assert.Equal(2f, match.OutputTranslationY, 1);
            Assert.Equal(0f, match.OutputRotation, 1);
            Assert.False(MatchWithForeknowledgeSubAlgorithm.CheckInputPath(dir));
        }

        [Fact]
        public void CalculateImageShiftMeasuresTheVerticalShift()
        {
            var shift = new CalculateImageShiftAlgorithm3 { SaveTestImages = false, InitialShift = 20 };
            shift.InputImage1 = ComponentPattern(100, 60);
            shift.InputImage2 = ComponentPattern(100, 83);
            shift.InputComponentOBB = new CvBox2D(new CvPoint2D32f(160, 96), new CvSize2D32f(120, 72), 0);
            shift.Execute();

            Assert.Equal(23.0, shift.OutputShift, 1);
            Assert.NotNull(shift.OutputTargetImageWithRoi);

            // Images of different size give no shift.
            shift.InputImage2 = Color(100, 100, 0);
            shift.Execute();
            Assert.Equal(0.0, shift.OutputShift);
        }

        #endregion

        #region pin and pad models, validation, cad image

        [Fact]
        public void MatchingPinmodelFitsTheTargetPinsToTheComponentPins()
        {
            var pins = DetectQuadComponent().OutputComponentPinCenters;
            var matching = new MatchingPinmodelAlgorithm
            {
                InputComponentPoints = pins,
                InputTargetPoints = pins.Select(p => new CvPoint2D32f(p.X + 5, p.Y - 3)).ToList(),
                InputTargetImage = QuadComponent(),
                InputComponentCenter = new CvPoint2D32f(100, 100)
            };
            matching.Execute();

            Assert.Equal(5f, matching.OutputTranslationX, 2);
            Assert.Equal(-3f, matching.OutputTranslationY, 2);
            Assert.Equal(0f, matching.OutputRotation, 2);
            Assert.Equal(1.0, matching.OutputComponentScalingX, 3);
            // The fitted pins are drawn red onto a copy of the target.
            Assert.Equal(255, Px(matching.OutputPositioningImage, 76, 51, 2));
        }

        [Fact]
        public void FindPinAndPadModelMeasureThePinRow()
        {
            var image = QuadComponent();
            var pins = new FindPinModelAlgorithm { InputImage = image, InputStartX = 71, InputStartY = 54, InputEndX = 127, InputEndY = 54 };
            pins.Execute();
            Assert.True(pins.OutputSuccess);
            Assert.Equal(14.0, pins.OutputDistance, 1);
            Assert.Equal(54f, pins.OutputStartPointY, 1);

            var pads = new FindPadModelAlgorithm { InputImage = image, InputStartX = 71, InputStartY = 54, InputEndX = 127, InputEndY = 54, InputPinHeight = 12 };
            pads.Execute();
            Assert.True(pads.OutputSuccess);
            Assert.Equal(5, pads.OutputNumberOfPads);
            Assert.Equal(14.0, pads.OutputDistance, 1);
        }

        [Fact]
        public void MatchingValidationScoresAgreeingPadsHigher()
        {
            var start = new[] { new CvPoint2D32f(71, 54), new CvPoint2D32f(145, 71), new CvPoint2D32f(127, 145), new CvPoint2D32f(54, 127) };
            var end = new[] { new CvPoint2D32f(127, 54), new CvPoint2D32f(145, 127), new CvPoint2D32f(71, 145), new CvPoint2D32f(54, 71) };
            var validation = new MatchingValidationAlgorithm
            {
                InputPinStartPositions = start, InputPinEndPositions = end, InputPinNumbers = new[] { 5, 5, 5, 5 }, InputPinDistances = new[] { 14.0, 14, 14, 14 },
                InputPadStartPositions = start, InputPadEndPositions = end, InputPadNumbers = new[] { 5, 5, 5, 5 }, InputPadDistances = new[] { 14.0, 14, 14, 14 },
                InputCorrelation = 1.0
            };
            validation.Execute();
            double agreeing = validation.OutputResult;
            // Symmetry, end positions, numbers and correlation are all 1, each with weight 1.
            Assert.Equal(1.0, agreeing, 3);

            validation.InputPadNumbers = new[] { 5, 3, 5, 5 };
            validation.InputPadEndPositions = end.Select(p => new CvPoint2D32f(p.X + 10, p.Y)).ToArray();
            validation.Execute();
            Assert.True(agreeing > validation.OutputResult);
            Assert.True(validation.OutputResult > 0);

            // Each side needs its entry: three sides give no score.
            validation.InputPadNumbers = new[] { 5, 5, 5 };
            validation.Execute();
            Assert.Equal(0.0, validation.OutputResult);
        }

        [Fact]
        public void CreateCadPinImageDrawsAPinBoxAtEachPosition()
        {
            var cad = new CreateCadPinImageAlgorithm
            {
                InputPinPositions = DetectQuadComponent().OutputComponentPinCenters,
                InputLength1 = 10,
                InputLength2 = 6
            };
            cad.Execute();

            Assert.Equal(1280, cad.OutputCadImage.Width);
            Assert.Equal(255, Px(cad.OutputCadImage, 71, 54));
            Assert.Equal(0, Px(cad.OutputCadImage, 100, 100));
        }

        [Fact]
        public void DetectPinsByShapeBuildsTheBallMatrix()
        {
            var balls = Color(200, 200, 30);
            for (int x = 0; x < 8; x++)
            {
                for (int y = 0; y < 8; y++)
                {
                    balls.Circle(51 + x * 14, 51 + y * 14, 5, CvScalar.ScalarAll(230), -1);
                }
            }
            var dir = TempDir();
            var detection = new DetectPinsByShapeAlgorithm
            {
                InputImage = balls,
                InputOOB = new CvBox2D(new CvPoint2D32f(100, 100), new CvSize2D32f(110, 110), 0),
                IsMatrixType = true,
                SaveResultImages = true,
                SaveImagePath = dir
            };
            detection.Execute();

            Assert.Equal(AlgorithmResults.Success, detection.Result);
            Assert.InRange(detection.OutputPinPoints.Count, 49, 64);
            Assert.All(detection.OutputPinPoints, p => Assert.InRange(p.X, 40f, 160f));
            Assert.InRange(detection.OutputOOB.Center.X, 92f, 108f);
            // The result and the overlay image are saved into the folder, each under its own name.
            Assert.True(File.Exists(dir + "pinResult.png") && File.Exists(dir + "pinOverlay.png"));

            // No balls: the detection aborts.
            detection.InputImage = Color(200, 200, 30);
            detection.Execute();
            Assert.Equal(AlgorithmResults.Error, detection.Result);
        }

        [Fact]
        public void MatchingPinsWithTemplateMarksEveryMatchingPin()
        {
            var balls = Color(120, 60, 30);
            balls.Circle(20, 30, 6, CvScalar.ScalarAll(230), -1);
            balls.Circle(60, 30, 6, CvScalar.ScalarAll(230), -1);
            balls.Rectangle(new CvRect(90, 20, 20, 20), CvScalar.ScalarAll(230), -1);
            var pin = Color(16, 16, 30);
            pin.Circle(8, 8, 6, CvScalar.ScalarAll(230), -1);
            var matching = new MatchingPinsWithTemplateAlgorithm { SaveResultImages = false, InputPinTemplate = pin, InputSearchImage = balls };
            matching.Execute();

            var marked = matching.OutputPinImage;
            Assert.Equal(255, Px(marked, 20, 22, 2));   // red box edge around the first pin
            Assert.Equal(255, Px(marked, 60, 22, 2));
            Assert.Equal(230, Px(marked, 100, 21, 2));  // the square is no pin
        }

        #endregion

        #region best illumination and component template

        [Fact]
        public void FindBestIlluminatedComponentImageTakesTheFirstImageWithOverexposedPixels()
        {
            var dim = Gray(60, 60, 100);
            var bright = Gray(60, 60, 120);
            bright.Rectangle(new CvRect(20, 20, 20, 20), new CvScalar(255), -1);
            var illuminated = new FindBestIlluminatedComponentImageAlgorithm();
            illuminated.InputImages = new List<IplImage> { dim, bright, bright.Clone() };
            illuminated.InputRoi = new CvBox2D(new CvPoint2D32f(30, 30), new CvSize2D32f(50, 50), 0);
            illuminated.Execute();

            Assert.Equal(1, illuminated.OutputBestImageIndex);
            Assert.Same(bright, illuminated.OutputBestImage);
            Assert.Equal(illuminated.Parameters.StartLightValue + 1, illuminated.OutputBestLightValue);
        }

        [Fact]
        public void CreateComponentTemplateCutsTheMaskedArea()
        {
            var dir = TempDir();
            var image = Gray(100, 80, 10);
            image.Rectangle(new CvRect(30, 20, 40, 30), new CvScalar(200), -1);
            var mask = Gray(100, 80, 0);
            mask.Rectangle(new CvRect(25, 15, 50, 40), new CvScalar(255), -1);
            var create = new CreateComponentTemplateAlgorithm { InputSavePath = dir, InputComponentImage = image, OriginalComponentImage = image.Clone(), InputMask = mask };
            create.Execute();

            Assert.Equal(AlgorithmResults.Success, create.Result);
            Assert.Equal(10, Px(create.OutputComponentTemplate, 1, 1));
            Assert.Equal(200, Px(create.OutputComponentTemplate, 10, 10));
            var stored = LoadTemplateParameters(dir, "componentTemplate.xml");
            Assert.Equal(create.OutputComponentTemplate.Width, stored.Width);
            Assert.InRange(stored.X, 24, 26);
        }

        [Fact]
        public void ScaleComponentScalesImageAndBoxAboutTheImageCentre()
        {
            // The camera image size: the box is scaled about its centre (640, 512).
            var image = Gray(1280, 1024, 0);
            image.Rectangle(new CvRect(690, 495, 20, 10), new CvScalar(200), -1);
            var scale = new ScaleComponentAlgorithm { SaveTestImages = false };
            scale.InputComponentImage = image;
            scale.InputBoundingBox = new CvBox2D(new CvPoint2D32f(700, 500), new CvSize2D32f(20, 10), 0);
            scale.InputReferenceScaleFactor = 2.0;
            scale.Execute();

            Assert.Equal(200, Px(scale.OutputScaledComponentImage, 745, 478));   // the rectangle now spans x 740..780
            Assert.Equal(0, Px(scale.OutputScaledComponentImage, 735, 478));
            Assert.Equal(760f, scale.OutputScaledBoundingBox.Center.X, 0);
            Assert.Equal(488f, scale.OutputScaledBoundingBox.Center.Y, 0);
            Assert.InRange(Math.Max(scale.OutputScaledBoundingBox.Size.Width, scale.OutputScaledBoundingBox.Size.Height), 39f, 41f);

            // A factor below MinScaleFactor leaves image and box as they are.
            scale.InputReferenceScaleFactor = 0.5;
            scale.Execute();
            Assert.Same(image, scale.OutputScaledComponentImage);
        }
        #endregion

        #region display: invert, overlay, visualization

        [Fact]
        public void InvertImageInvertsInsideTheMaskOnly()
        {
            var invert = new InvertImageAlgorithm();
            invert.Parameters.Activated = true;
            invert.InputImage = Gray(10, 10, 200);
            var mask = Gray(10, 10, 0);
            mask.Rectangle(new CvRect(0, 0, 5, 10), new CvScalar(255), -1);
            invert.InputMask = mask;
            invert.Execute();

            Assert.Equal(55, Px(invert.OutputImage, 2, 5));
            Assert.Equal(0, Px(invert.OutputImage, 8, 5));
        }

        [Fact]
        public void InvertImageDeactivatedPassesTheInputThrough()
        {
            var invert = new InvertImageAlgorithm();
            var input = Gray(4, 4, 10);
            invert.InputImage = input;
            invert.Execute();
            Assert.Same(input, invert.OutputImage);
        }

        private static VirtualOverlayAlgorithm OverlayOnGrayTarget()
        {
            var overlay = new VirtualOverlayAlgorithm();
            overlay.Parameters.PinColor = VirtualOverlayAlgorithm.ColorType.White;
            overlay.InputTargetImage = Gray(40, 40, 100);
            var pins = Color(40, 40, 0);
            pins.Rectangle(new CvRect(10, 10, 5, 5), CvScalar.ScalarAll(255), -1);
            overlay.InputPinOverlay = pins;
            overlay.InputComponentOBB = new CvBox2D(new CvPoint2D32f(20, 20), new CvSize2D32f(10, 10), 0);
            return overlay;
        }

        [Fact]
        public void VirtualOverlayBlendsTheMovedPinOverlayOntoTheTarget()
        {
            var overlay = OverlayOnGrayTarget();
            overlay.TranslationX = 6;
            overlay.Execute();

            var output = overlay.OutputImageWithTransformedPinOverlay;
            Assert.Equal(AlgorithmResults.Success, overlay.Result);
            Assert.Equal(3, output.NChannels);
            Assert.Equal(255, Px(output, 18, 12));
            Assert.Equal(100, Px(output, 12, 12));
        }

        [Fact]
        public void VirtualOverlayTransparencyAndMovementLimits()
        {
            var overlay = OverlayOnGrayTarget();
            overlay.OverlayTransparency = 0.5;
            overlay.Execute();
            // Half target, half pin colour.
            Assert.InRange(Px(overlay.OutputImageWithTransformedPinOverlay, 12, 12), 176, 179);

            // Center x 20 in a 40 wide image: moving left stops at -20.
            overlay.Parameters.MovementStep = 15f;
            overlay.MoveLeft();
            overlay.MoveLeft();
            Assert.Equal(-20f, overlay.TranslationX);
            Assert.True(overlay.RepaintNecessary());
        }

        [Fact]
        public void VirtualOverlayWithoutComponentBoxFails()
        {
            var overlay = OverlayOnGrayTarget();
            overlay.InputComponentOBB = new CvBox2D();
            overlay.Execute();
            Assert.Equal(AlgorithmResults.Error, overlay.Result);
        }

        [Fact]
        public void VisualizationScalesMirrorsAndDrawsCrosshairs()
        {
            var visualization = new VisualizationAlgorithm();
            visualization.SetImageDimensions(40, 30);
            visualization.SetWindowDimensions(20, 15);
            visualization.MirrorLeftRight = true;
            var image = Color(40, 30, 0);
            image.Rectangle(new CvRect(0, 0, 4, 4), CvScalar.ScalarAll(255), -1);
            visualization.InputImage = image;
            visualization.ShowCrosshairs = true;
            visualization.Execute();

            var output = visualization.OutputImage;
            Assert.Equal(20, output.Width);
            Assert.Equal(15, output.Height);
            Assert.Equal(255, Px(output, 19, 0));
            Assert.Equal(0, Px(output, 0, 0));
            // The crosshair's vertical arm runs through the image centre.
            Assert.True(Px(image, 20, 10) > 0);
        }

        #endregion

        [Fact]
        public void ClearingActiveAfterTheStartNotificationStillEndsTheRun()
        {
            var invert = new InvertImageAlgorithm();
            invert.Parameters.Activated = true;
            invert.InputImage = Gray(8, 8, 200);
            var running = new List<bool>();
            invert.AlgorithmStateChanged += (s, e) => { running.Add(invert.Running); invert.Active = false; };

            invert.Execute();

            Assert.False(invert.Running);
            Assert.Equal(new[] { true, false }, running);
        }

        [Fact]
        public void ScaleComponentScalesTheBoxAboutTheCentreOfASmallerImage()
        {
            // A 640x480 image: image and box are scaled about (320, 240).
            var image = Gray(640, 480, 0);
            image.Rectangle(new CvRect(360, 245, 20, 10), new CvScalar(200), -1);
            var scale = new ScaleComponentAlgorithm { SaveTestImages = false };
            scale.InputComponentImage = image;
            scale.InputBoundingBox = new CvBox2D(new CvPoint2D32f(370, 250), new CvSize2D32f(20, 10), 0);
            scale.InputReferenceScaleFactor = 2.0;
            scale.Execute();

            Assert.Equal(200, Px(scale.OutputScaledComponentImage, 415, 260));   // the rectangle now spans x 400..440
            Assert.Equal(420f, scale.OutputScaledBoundingBox.Center.X, 0);
            Assert.Equal(260f, scale.OutputScaledBoundingBox.Center.Y, 0);
        }

        /// <summary>The first run waits until the test lets it go on; later runs return at once.</summary>
        private sealed class HeldAlgorithm : AlgorithmWithoutExecutionTracing
        {
            public readonly ManualResetEvent Started = new ManualResetEvent(false);
            public readonly ManualResetEvent Release = new ManualResetEvent(false);
            public int Runs;

            protected override void OnInitInstance()
            {
            }

            protected override void OnExecute()
            {
                if (Interlocked.Increment(ref Runs) == 1)
                {
                    Started.Set();
                    Release.WaitOne(5000);
                }
            }
        }

        [Fact]
        public void AnAbortedRunKeepsASecondExecuteOutUntilItHasEnded()
        {
            var algorithm = new HeldAlgorithm();
            Task first = Task.Run(() => algorithm.Execute());
            Assert.True(algorithm.Started.WaitOne(5000));

            algorithm.Abort();
            algorithm.Execute();

            Assert.Equal(1, algorithm.Runs);
            Assert.True(algorithm.Running);
            algorithm.Release.Set();
            Assert.True(first.Wait(5000));
            Assert.False(algorithm.Running);
            Assert.Equal(AlgorithmResults.Aborted, algorithm.Result);
        }

        [Fact]
        public void ScaleComponentScalesPointsByTheFactorAppliedToTheImage()
        {
            var image = Gray(1280, 1024, 0);
            var scale = new ScaleComponentAlgorithm { SaveTestImages = false };
            scale.InputComponentImage = image;
            scale.InputBoundingBox = new CvBox2D(new CvPoint2D32f(700, 500), new CvSize2D32f(20, 10), 0);
            scale.InputReferenceScaleFactor = 2.0;
            scale.Execute();
            // Scaled by 2 about the image centre (640, 512).
            Assert.Equal(840f, scale.ScaleAllPoints(new List<CvPoint2D32f> { new CvPoint2D32f(740, 512) })[0].X, 0);

            // 0.5 is below MinScaleFactor: the image is left as it is, and so are the points.
            scale.InputReferenceScaleFactor = 0.5;
            scale.Execute();
            Assert.Same(image, scale.OutputScaledComponentImage);
            CvPoint2D32f point = scale.ScaleAllPoints(new List<CvPoint2D32f> { new CvPoint2D32f(740, 512) })[0];
            Assert.Equal(740f, point.X, 0);
            Assert.Equal(512f, point.Y, 0);
        }
    }
}
