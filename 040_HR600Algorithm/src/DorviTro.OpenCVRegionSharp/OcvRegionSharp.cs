using System.Collections.Generic;
using OpenCvSharp;

namespace DorviTro.OpenCVRegionSharp
{
    /// <summary>
    /// A region of an image: a set of pixels, kept as horizontal runs sorted by row and column.
    /// </summary>
    public class OcvRegionSharp
    {
        /// <summary>
        /// The pixels Start to End (both inclusive) of one row.
        /// </summary>
        private struct Run
        {
            public int Row;
            public int Start;
            public int End;
        }

        private readonly List<Run> runs;

        private OcvRegionSharp(List<Run> runs)
        {
            this.runs = runs;
        }

        /// <summary>
        /// The region of all pixels whose gray value lies in [min, max].
        /// </summary>
        public static OcvRegionSharp Treshold(IplImage image, int min, int max)
        {
            CvSize size = image.GetSize();
            IplImage gray = image;
            if (image.NChannels != 1)
            {
                gray = new IplImage(size, image.Depth, 1);
                image.CvtColor(gray, ColorConversion.BgrToGray);
            }

            using (IplImage lower = new IplImage(size, gray.Depth, 1))
            using (IplImage upper = new IplImage(size, gray.Depth, 1))
            using (IplImage mask = new IplImage(size, BitDepth.U8, 1))
            {
                // value > min - 1 and value <= max
                gray.Threshold(lower, min - 1, 255, ThresholdType.Binary);
                gray.Threshold(upper, max, 255, ThresholdType.BinaryInv);
                lower.And(upper, lower);
                lower.ConvertScale(mask);
                return new OcvRegionSharp(ReadRuns(mask));
            }
        }

        /// <summary>
        /// The union of the regions.
        /// </summary>
        public static OcvRegionSharp Union(List<OcvRegionSharp> regions)
        {
            List<Run> all = new List<Run>();
            foreach (OcvRegionSharp region in regions)
            {
                all.AddRange(region.runs);
            }
            all.Sort((a, b) => a.Row != b.Row ? a.Row.CompareTo(b.Row) : a.Start.CompareTo(b.Start));

            // Join the overlapping and touching runs of each row.
            List<Run> merged = new List<Run>();
            foreach (Run run in all)
            {
                int last = merged.Count - 1;
                if (last >= 0 && merged[last].Row == run.Row && run.Start <= merged[last].End + 1)
                {
                    Run joined = merged[last];
                    if (run.End > joined.End)
                    {
                        joined.End = run.End;
                        merged[last] = joined;
                    }
                }
                else
                {
                    merged.Add(run);
                }
            }
            return new OcvRegionSharp(merged);
        }

        /// <summary>
        /// Splits the region into its connected parts, in the order of their first pixel (row by row).
        /// </summary>
        /// <param name="neighbourhood">0: pixels touching at an edge are connected (4-neighbourhood);
        /// otherwise pixels touching at an edge or a corner (8-neighbourhood).</param>
        public List<OcvRegionSharp> Connection(int neighbourhood)
        {
            int reach = (neighbourhood == 0) ? 0 : 1;
            int[] parent = new int[runs.Count];
            for (int i = 0; i < parent.Length; i++)
            {
                parent[i] = i;
            }

            int prevStart = 0;
            int prevEnd = 0;
            int index = 0;
            while (index < runs.Count)
            {
                int row = runs[index].Row;
                int rowStart = index;
                while (index < runs.Count && runs[index].Row == row)
                {
                    index++;
                }

                if (prevEnd > prevStart && runs[prevStart].Row == row - 1)
                {
                    int p = prevStart;
                    for (int j = rowStart; j < index; j++)
                    {
                        // Both rows are sorted, so the runs of the row above that end left of this
                        // run cannot touch the runs after it either.
                        while (p < prevEnd && runs[p].End + reach < runs[j].Start)
                        {
                            p++;
                        }
                        for (int q = p; q < prevEnd && runs[q].Start <= runs[j].End + reach; q++)
                        {
                            Unite(parent, q, j);
                        }
                    }
                }
                prevStart = rowStart;
                prevEnd = index;
            }

            List<OcvRegionSharp> regions = new List<OcvRegionSharp>();
            Dictionary<int, List<Run>> regionRuns = new Dictionary<int, List<Run>>();
            for (int i = 0; i < runs.Count; i++)
            {
                int root = Find(parent, i);
                List<Run> list;
                if (!regionRuns.TryGetValue(root, out list))
                {
                    list = new List<Run>();
                    regionRuns.Add(root, list);
                    regions.Add(new OcvRegionSharp(list));
                }
                list.Add(runs[i]);
            }
            return regions;
        }

        /// <summary>
        /// The number of pixels of the region.
        /// </summary>
        public int Area()
        {
            int area = 0;
            foreach (Run run in runs)
            {
                area += run.End - run.Start + 1;
            }
            return area;
        }

        /// <summary>
        /// The center of gravity of the region, rounded to whole pixels.
        /// </summary>
        public CvPoint Center()
        {
            double sumX = 0;
            double sumY = 0;
            int area = 0;
            foreach (Run run in runs)
            {
                int length = run.End - run.Start + 1;
                sumX += (run.Start + run.End) * 0.5 * length;
                sumY += (double)run.Row * length;
                area += length;
            }
            return new CvPoint((int)System.Math.Round(sumX / area), (int)System.Math.Round(sumY / area));
        }

        /// <summary>
        /// The smallest rotated rectangle around the pixel centers of the region.
        /// </summary>
        public CvBox2D BoundingRectOA()
        {
            if (runs.Count == 0)
            {
                return new CvBox2D();
            }

            using (CvMemStorage storage = new CvMemStorage())
            {
                // The first and the last pixel of each run span the same convex hull as all pixels.
                CvSeq<CvPoint> points = new CvSeq<CvPoint>(SeqType.EltypePoint, storage);
                foreach (Run run in runs)
                {
                    points.Push(new CvPoint(run.Start, run.Row));
                    points.Push(new CvPoint(run.End, run.Row));
                }
                return points.MinAreaRect2();
            }
        }

        /// <summary>
        /// Sets the pixels of the region in image to value.
        /// </summary>
        public void Draw(IplImage image, byte value)
        {
            using (IplImage mask = ToMask(image.GetSize()))
            {
                image.Set(CvScalar.ScalarAll(value), mask);
            }
        }

        /// <summary>
        /// Draws the borders of the region (outer borders and holes) into image.
        /// </summary>
        public void DrawContour(IplImage image, CvScalar color)
        {
            using (IplImage mask = ToMask(image.GetSize()))
            using (CvMemStorage storage = new CvMemStorage())
            {
                CvSeq<CvPoint> contours;
                mask.FindContours(storage, out contours, CvContour.SizeOf, ContourRetrieval.List, ContourChain.ApproxSimple);
                image.DrawContours(contours, color, color, 1);
            }
        }

        private static unsafe List<Run> ReadRuns(IplImage mask)
        {
            List<Run> result = new List<Run>();
            int width = mask.Width;
            for (int y = 0; y < mask.Height; y++)
            {
                byte* row = mask.ImageDataPtr + (long)y * mask.WidthStep;
                int x = 0;
                while (x < width)
                {
                    if (row[x] == 0)
                    {
                        x++;
                        continue;
                    }
                    int start = x;
                    while (x < width && row[x] != 0)
                    {
                        x++;
                    }
                    result.Add(new Run { Row = y, Start = start, End = x - 1 });
                }
            }
            return result;
        }

        /// <summary>
        /// A single-channel 8-bit image of the given size, 255 on the region and 0 elsewhere.
        /// </summary>
        private unsafe IplImage ToMask(CvSize size)
        {
            IplImage mask = new IplImage(size, BitDepth.U8, 1);
            foreach (Run run in runs)
            {
                if (run.Row < 0 || run.Row >= size.Height)
                {
                    continue;
                }
                byte* row = mask.ImageDataPtr + (long)run.Row * mask.WidthStep;
                int end = System.Math.Min(run.End, size.Width - 1);
                for (int x = System.Math.Max(run.Start, 0); x <= end; x++)
                {
                    row[x] = 255;
                }
            }
            return mask;
        }

        private static int Find(int[] parent, int i)
        {
            while (parent[i] != i)
            {
                parent[i] = parent[parent[i]];
                i = parent[i];
            }
            return i;
        }

        private static void Unite(int[] parent, int a, int b)
        {
            int rootA = Find(parent, a);
            int rootB = Find(parent, b);
            if (rootA != rootB)
            {
                // The earlier run stays the root, so a region is named by its first run.
                if (rootA < rootB)
                {
                    parent[rootB] = rootA;
                }
                else
                {
                    parent[rootA] = rootB;
                }
            }
        }
    }
}
