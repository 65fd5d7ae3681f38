using OpenCvSharp;
using System.Collections.Generic;
using System.Linq;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Algorithms
{
    /// <summary>
    /// Class PinAnalysisAlgorithm.
    /// Implements the <see cref="Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces.IPinAnalysisAlgorithm" />
    /// </summary>
    /// <seealso cref="Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces.IPinAnalysisAlgorithm" />
    public class PinAnalysisAlgorithm : IPinAnalysisAlgorithm
    {
        /// <summary>
        /// Gets or sets the status of this algorithm.
        /// </summary>
        /// <value>The algorithm status.</value>
        public AlgorithmStatusType AlgStatus { get; set; }

        /// <summary>
        /// Gets or sets the bounding box of the component.
        /// </summary>
        /// <value>The component bounding box.</value>
        public CvBox2D ComponentBoundingBox { get; set; }

        /// <summary>
        /// Gets or sets the component ROI.
        /// </summary>
        /// <value>The component ROI.</value>
        public CvRect ComponentROI { get; set; }

        /// <summary>
        /// Gets or sets the component search ROI image for this target image.
        /// </summary>
        /// <value>The component search ROI image.</value>
        public IplImage ComponentSearchROIImage { get; set; }

        /// <summary>
        /// Gets or sets the contour found.
        /// </summary>
        /// <value>The contour found.</value>
        public int ContourFound { get; set; }

        /// <summary>
        /// Gets or sets the detected contours.
        /// </summary>
        /// <value>The detected contours.</value>
        public CvSeq<CvPoint> DetectedContours { get; set; }

        /// <summary>
        /// Gets or sets the detected contours memory.
        /// </summary>
        /// <value>The detected contours memory.</value>
        public CvMemStorage DetectedContoursMemory { get; set; }

        /// <summary>
        /// Gets or sets the input image for this algorithm.
        /// </summary>
        /// <value>The input image.</value>
        public IplImage InputImage { get; set; }
        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Executes this found pins analysis algorithm.
        /// </summary>
        public void Execute()
        {
            if (InputImage != null)
            {
                // The previous storage holds the contours of the last run; it is released before
                // FindImageContours allocates a new one.
                DetectedContoursMemory?.Dispose();
                FindImageContours(InputImage, true);
            }
        }

        /// <summary>
        /// Draws the convex hull for the found points.
        /// </summary>
        /// <param name="contours">The found contours to form the hull.</param>
        /// <param name="hull">The hull.</param>
        /// <param name="processImage">The process image.</param>
        private void DrawConvexHull(CvSeq<CvPoint> contours, int[] hull, IplImage processImage)
        {
            var prev = contours[hull.Last()].Value;
            foreach (var i in hull)
            {
                var pointer = contours[i].Value;
                Cv.Line(processImage, prev, pointer, new CvColor(255, 255, 255));
                prev = pointer;
            }
        }

        /// <summary>
        /// Finds the contours of the image and sets the region of interest if set.
        /// </summary>
        /// <param name="processImage">The process image.</param>
        /// <param name="getROI">The region of interest.</param>
        private void FindImageContours(IplImage processImage, bool getROI)
        {
            //Identifying THE Pin Search ROI, this is not the final box! We need the OBB or an AABB to finally recalc the OBB via Opencv!

            if (processImage != null)
            {
                // FindContours writes into the image it scans, so it runs on a copy; processImage
                // itself may still be copied below.
                var gray = processImage.Clone();

                DetectedContoursMemory = new CvMemStorage();
                var pointer = DetectedContours;

                //Find image contours
                ContourFound = Cv.FindContours(gray, DetectedContoursMemory, out pointer,
                    CvContour.SizeOf, ContourRetrieval.Tree, ContourChain.ApproxSimple,
                    new CvPoint(0, 0));
                DetectedContours = pointer;
                var outlineImage = processImage.Clone();

                outlineImage.SetZero();
                var closePoints = new CvPoint[ContourFound];

                //Iterator variables
                var i = 0;
                float maxFoundWidth = 0;
                float maxFoundHeight = 0;
                float sumWidth = 0;
                float sumHeight = 0;

                //Iterate over all found contours and find the max width and the max height of the contours,
                //further calculate the sum of the width and height to create average values to disunite rectangles close together (pins of components)
                for (var c = DetectedContours; c != null; c = c.HNext)
                {
                    // Only top-level contours are walked via HNext, while ContourFound also counts
                    // nested ones in Tree mode. closePoints entries past the walked ones stay at
                    // (0,0).
                    var moment = c.Moments(true);
                    closePoints[i].X = (int)(moment.M10 / moment.M00);
                    closePoints[i].Y = (int)(moment.M01 / moment.M00);
                    sumWidth += c.BoundingRect().Width;
                    sumHeight += c.BoundingRect().Height;
                    if (c.BoundingRect().Width > maxFoundWidth)
                    {
                        maxFoundWidth = c.BoundingRect().Width;
                    }

                    if (c.BoundingRect().Height > maxFoundHeight)
                    {
                        maxFoundHeight = c.BoundingRect().Height;
                    }

                    i++;
                }

                var avgWidth = sumWidth / ContourFound;
                var avgHeight = sumHeight / ContourFound;

                // The test counts the points kept below. The hull of the centroids is drawn as a
                // closed outline on a blank image. With three points or fewer, the image itself is
                // searched instead.
                if (closePoints.Count(p => p.X > 0 && p.Y > 0) > 3)
                {
                    var points = new List<CvPoint>();
                    foreach (var closePoint in closePoints)
                    {
                        // This drops the unset (0,0) entries, and also any centroid lying on the
                        // top or left edge.
                        if (closePoint.X > 0 && closePoint.Y > 0)
                        {
                            points.Add(closePoint);
                        }
                    }

                    Cv.ConvexHull2(points.ToArray(), out var convexHull, ConvexHullOrientation.Clockwise);
                    // Starting from the last hull point closes the outline.
                    var prev = convexHull.Last();
                    foreach (var convPointer in convexHull)
                    {
                        Cv.Line(outlineImage, prev, convPointer, CvColor.White);
                        prev = convPointer;
                    }
                }
                else
                {
                    processImage.Copy(outlineImage);
                }

                using (var maxContourStorage = new CvMemStorage())
                {
                    double x = 0;
                    double y = 0;
                    float width = 0;
                    float height = 0;
                    // Only the first top-level contour of the outline, pointerRef, sets the ROI or
                    // the box.
                    if (Cv.FindContours(outlineImage, maxContourStorage, out var pointerRef, CvContour.SizeOf,
                        ContourRetrieval.Tree, ContourChain.ApproxSimple, new CvPoint(0, 0)) > 0 &&
                       pointerRef != null)
                    {
                        if (getROI) //Targtet search ROI
                        {
                            var rect = pointerRef.BoundingRect();

                            // When the largest pin is at least half the outline's width or height,
                            // the rect is used as is. Otherwise, rect (100,80,200,150) with a
                            // largest pin of 20x10 gives (90,75,230,165). That adds half a pin on
                            // the left and top and a full pin on the right and bottom.
                            if (maxFoundHeight >= rect.Height / 2 || maxFoundWidth >= rect.Width / 2)
                            {
                                x = rect.X;
                                y = rect.Y;
                                width = rect.Width;
                                height = rect.Height;
                            }
                            else
                            {
                                x = rect.X - maxFoundWidth / 2f;
                                y = rect.Y - maxFoundHeight / 2f;
                                width = rect.Width + maxFoundWidth + maxFoundWidth / 2f;
                                height = rect.Height + maxFoundHeight + maxFoundHeight / 2f;
                            }

                            ComponentROI = new CvRect((int)x, (int)y, (int)width, (int)height);

                            //Create new image from the selected region
                            // The ComponentROI part is copied into a new image of the same depth
                            // and channels, and InputImage's ROI is reset right after.
                            InputImage.SetROI(ComponentROI);
                            ComponentROI = InputImage.GetROI();
                            ComponentSearchROIImage = new IplImage(ComponentROI.Size, InputImage.Depth, InputImage.NChannels);
                            Cv.Copy(InputImage, ComponentSearchROIImage);
                            InputImage.ResetROI();

                            // Second stage: the same search runs on the cropped image with getROI
                            // false. It sets ComponentBoundingBox and replaces DetectedContours,
                            // DetectedContoursMemory and ContourFound with those of the crop.
                            FindImageContours(ComponentSearchROIImage, false);
                        }
                        else
                        {
                            // The size grows by 1.5 times the largest pin found in the crop. The
                            // min-area angle is dropped, and the box is stored with angle 0.
                            var rect = pointerRef.MinAreaRect2();
                            width = rect.Size.Width + maxFoundWidth + maxFoundWidth / 2f;
                            height = rect.Size.Height + maxFoundHeight + maxFoundHeight / 2f;

                            ComponentBoundingBox = new CvBox2D(rect.Center, new CvSize2D32f(width, height), 0);
                        }
                    }
                }

                gray?.Dispose();
                outlineImage?.Dispose();
            }
        }
    }
}
