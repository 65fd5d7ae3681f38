// Stand-in for OpenCvSharp 2.x's sequences (CvSeq, CvSeq<T>, CvContour, CvMemStorage): managed lists of points whose geometry is computed by OpenCvSharp4 (Cv2).
extern alias cv4;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cv4 = cv4::OpenCvSharp;

namespace OpenCvSharp
{
    /// <summary>Keeps the sequences created in it; disposing it lets them go.</summary>
    public class CvMemStorage : IDisposable
    {
        private readonly List<CvSeq> sequences = new List<CvSeq>();

        public CvMemStorage()
        {
        }

        internal void Add(CvSeq seq)
        {
            sequences.Add(seq);
        }

        public void Dispose()
        {
            sequences.Clear();
        }
    }

    /// <summary>The contour header of the C API.</summary>
    public static class CvContour
    {
        /// <summary>Header size the C API asks for; the contours here are managed lists, so it is not used.</summary>
        public static readonly int SizeOf = 128;
    }

    /// <summary>A sequence; for point sequences the contour geometry of the C API.</summary>
    public abstract class CvSeq
    {
        static CvSeq()
        {
            NativeLibrary.Preload();
        }

        /// <summary>True for a contour that bounds a hole (odd depth in the contour tree).</summary>
        internal bool IsHole { get; set; }

        internal abstract Cv4.Point[] IntPoints();

        internal abstract Cv4.Point2f[] FloatPoints();

        internal abstract bool HasIntPoints { get; }

        public double ContourArea()
        {
            return HasIntPoints ? Cv4.Cv2.ContourArea(IntPoints()) : Cv4.Cv2.ContourArea(FloatPoints());
        }

        public CvRect BoundingRect()
        {
            return CvRect.From(HasIntPoints ? Cv4.Cv2.BoundingRect(IntPoints()) : Cv4.Cv2.BoundingRect(FloatPoints()));
        }

        /// <summary>The rotated rectangle of least area around the points (angle in [-90, 0)).</summary>
        public CvBox2D MinAreaRect2()
        {
            return CvBox2D.FromMinAreaRect(HasIntPoints ? Cv4.Cv2.MinAreaRect(IntPoints()) : Cv4.Cv2.MinAreaRect(FloatPoints()));
        }

        /// <summary>The ellipse that fits the points best (least squares); needs at least 5 points.</summary>
        public CvBox2D FitEllipse2()
        {
            return Interop.Run(() => CvBox2D.From(Cv4.Cv2.FitEllipse(FloatPoints())));
        }

        public void MinEnclosingCircle(out CvPoint2D32f center, out float radius)
        {
            Cv4.Point2f c;
            Cv4.Cv2.MinEnclosingCircle(FloatPoints(), out c, out radius);
            center = CvPoint2D32f.From(c);
        }

        /// <summary>Moments of the contour (the polygon the points describe).</summary>
        public CvMoments ContoursMoments()
        {
            return Moments(false);
        }

        public CvMoments Moments(bool binary)
        {
            return new CvMoments(HasIntPoints ? Cv4.Cv2.Moments(IntPoints(), binary) : Cv4.Cv2.Moments(FloatPoints(), binary));
        }

        /// <summary>The convex hull of the points, in the given orientation.</summary>
        public void ConvexHull2(out CvPoint[] hull, ConvexHullOrientation orientation)
        {
            hull = Cv4.Cv2.ConvexHull(IntPoints(), orientation == ConvexHullOrientation.Clockwise).Select(CvPoint.From).ToArray();
        }

        /// <summary>
        /// Builds the contour tree of FindContours: HNext links the contours of one level, VNext leads to the first contour
        /// inside. Returns the first top-level contour, or null.
        /// </summary>
        internal static CvSeq<CvPoint> FromContours(Cv4.Point[][] contours, Cv4.HierarchyIndex[] hierarchy, CvMemStorage storage)
        {
            var seqs = new CvSeq<CvPoint>[contours.Length];
            for (int i = 0; i < contours.Length; i++)
            {
                seqs[i] = new CvSeq<CvPoint>(SeqType.Polygon, storage);
                seqs[i].PushMulti(contours[i].Select(CvPoint.From).ToArray());
            }
            CvSeq<CvPoint> first = null;
            for (int i = 0; i < contours.Length; i++)
            {
                Cv4.HierarchyIndex h = hierarchy[i];
                seqs[i].HNext = h.Next >= 0 ? seqs[h.Next] : null;
                seqs[i].VNext = h.Child >= 0 ? seqs[h.Child] : null;
                int depth = 0;
                for (int p = h.Parent; p >= 0; p = hierarchy[p].Parent)
                {
                    depth++;
                }
                seqs[i].IsHole = depth % 2 == 1;
                if (first == null && h.Parent < 0 && h.Previous < 0)
                {
                    first = seqs[i];
                }
            }
            return first;
        }
    }

    /// <summary>A growable sequence of T (points, circles) with the links of a contour tree; reading gives T? as cvGetSeqElem gives a pointer.</summary>
    public class CvSeq<T> : CvSeq, IEnumerable<T?> where T : struct
    {
        private readonly List<T> items = new List<T>();

        public CvSeq(SeqType seqFlags, CvMemStorage storage)
        {
            if (storage != null)
            {
                storage.Add(this);
            }
        }

        public CvSeq<T> HNext { get; set; }
        public CvSeq<T> VNext { get; set; }

        public int Total
        {
            get { return items.Count; }
        }

        /// <summary>Element index, or null when the sequence has no such element.</summary>
        public T? this[int index]
        {
            get
            {
                if (index < 0)
                {
                    index += items.Count;
                }
                return index >= 0 && index < items.Count ? items[index] : (T?)null;
            }
        }

        public void Push(T element)
        {
            items.Add(element);
        }

        public void PushFront(T element)
        {
            items.Insert(0, element);
        }

        /// <summary>Adds the elements at the back.</summary>
        public void PushMulti(T[] elements, InsertPosition where = InsertPosition.Back)
        {
            items.AddRange(elements);
        }

        public T[] ToArray()
        {
            return items.ToArray();
        }

        /// <summary>A copy of the elements, without the links.</summary>
        public CvSeq<T> Clone()
        {
            var copy = new CvSeq<T>(SeqType.Polygon, null) { IsHole = IsHole };
            copy.items.AddRange(items);
            return copy;
        }

        public IEnumerator<T?> GetEnumerator()
        {
            foreach (T item in items)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override bool HasIntPoints
        {
            get { return typeof(T) == typeof(CvPoint); }
        }

        internal override Cv4.Point[] IntPoints()
        {
            if (!HasIntPoints)
            {
                throw new OpenCvSharpException("The sequence does not hold CvPoint elements");
            }
            return ((List<CvPoint>)(object)items).Select(p => p.ToCv4()).ToArray();
        }

        internal override Cv4.Point2f[] FloatPoints()
        {
            if (typeof(T) == typeof(CvPoint2D32f))
            {
                return ((List<CvPoint2D32f>)(object)items).Select(p => p.ToCv4()).ToArray();
            }
            return IntPoints().Select(p => new Cv4.Point2f(p.X, p.Y)).ToArray();
        }
    }
}
