// Stand-in for OpenCvSharp 2.x's CvMat (the C API matrix), holding an OpenCvSharp4 Mat.
extern alias cv4;
using System;
using System.Runtime.InteropServices;
using Cv4 = cv4::OpenCvSharp;

namespace OpenCvSharp
{
    /// <summary>A rows x cols matrix of one MatrixType.</summary>
    public class CvMat : CvArr
    {
        static CvMat()
        {
            NativeLibrary.Preload();
        }

        private readonly Cv4.Mat mat;

        internal CvMat(Cv4.Mat mat)
        {
            this.mat = mat;
        }

        /// <summary>A new matrix, all elements 0.</summary>
        public CvMat(int rows, int cols, MatrixType type)
            : this(rows, cols, type, new CvScalar(0))
        {
        }

        /// <summary>A new matrix with every element set to value.</summary>
        public CvMat(int rows, int cols, MatrixType type, CvScalar value)
            : this(new Cv4.Mat(rows, cols, (int)type, value.ToCv4()))
        {
        }

        /// <summary>A new matrix holding a copy of elements (an array of numbers or of point structs, in row order).</summary>
        public CvMat(int rows, int cols, MatrixType type, Array elements)
            : this(rows, cols, type)
        {
            long bytes = Math.Min((long)elements.Length * Marshal.SizeOf(elements.GetType().GetElementType()),
                (long)mat.Total() * mat.ElemSize());
            GCHandle handle = GCHandle.Alloc(elements, GCHandleType.Pinned);
            try
            {
                unsafe
                {
                    Buffer.MemoryCopy(handle.AddrOfPinnedObject().ToPointer(), mat.Data.ToPointer(), bytes, bytes);
                }
            }
            finally
            {
                handle.Free();
            }
        }

        internal override Cv4.Mat Arr
        {
            get { return mat; }
        }

        public int Rows
        {
            get { return mat.Rows; }
        }

        public int Cols
        {
            get { return mat.Cols; }
        }

        public int Width
        {
            get { return mat.Cols; }
        }

        public int Height
        {
            get { return mat.Rows; }
        }

        public MatrixType ElemType
        {
            get { return (MatrixType)mat.Type().Value; }
        }

        /// <summary>Element idx0 in row order (cvGet1D).</summary>
        public CvScalar this[int idx0]
        {
            get { return Get1D(idx0); }
        }

        /// <summary>Matrix product.</summary>
        public static CvMat operator *(CvMat a, CvMat b)
        {
            var result = new CvMat(a.Rows, b.Cols, a.ElemType);
            Cv.MatMul(a, b, result);
            return result;
        }

        public static CvMat operator *(double scale, CvMat m)
        {
            var result = new CvMat(m.Rows, m.Cols, m.ElemType);
            m.ConvertScale(result, scale);
            return result;
        }

        public static CvMat operator /(CvMat m, double divisor)
        {
            return (1.0 / divisor) * m;
        }

        /// <summary>Sum per element.</summary>
        public static CvMat operator +(CvMat a, CvMat b)
        {
            var result = new CvMat(a.Rows, a.Cols, a.ElemType);
            a.Add(b, result);
            return result;
        }

        public CvMat Clone()
        {
            return new CvMat(mat.Clone());
        }

        /// <summary>Element (row, col) of a single-channel matrix.</summary>
        public double mGet(int row, int col)
        {
            return GetReal2D(row, col);
        }

        public void mSet(int row, int col, double value)
        {
            SetReal2D(row, col, value);
        }

        /// <summary>Ones on the diagonal, zeros elsewhere.</summary>
        public void SetIdentity()
        {
            Cv4.Cv2.SetIdentity(mat);
        }

        /// <summary>dst = inverse of this (LU decomposition); returns 0 if this is singular.</summary>
        public double Inv(CvArr dst)
        {
            return Cv4.Cv2.Invert(mat, dst.Arr, Cv4.DecompTypes.LU);
        }

        /// <summary>Fits a line to the 2D points of this matrix; line gets (vx, vy, x0, y0): a unit direction and a point on the line.</summary>
        public void FitLine(DistanceType distType, double param, double reps, double aeps, float[] line)
        {
            using (var result = new Cv4.Mat())
            {
                Cv4.Cv2.FitLine(mat, result, (Cv4.DistanceTypes)(int)distType, param, reps, aeps);
                for (int i = 0; i < line.Length && i < result.Total(); i++)
                {
                    line[i] = result.At<float>(i);
                }
            }
        }

        /// <summary>The rotated rectangle of least area around the points of this matrix (angle in [-90, 0)).</summary>
        public CvBox2D MinAreaRect2()
        {
            return CvBox2D.FromMinAreaRect(Cv4.Cv2.MinAreaRect(mat));
        }

        /// <summary>Undistorts the 2-channel image points of this matrix into dst (normalized, or by P when given).</summary>
        public void UndistortPoints(CvMat dst, CvMat cameraMatrix, CvMat distCoeffs, CvMat r = null, CvMat p = null)
        {
            Cv4.Cv2.UndistortPoints(mat, dst.Arr, cameraMatrix.Arr, distCoeffs.Arr, Interop.In(r), Interop.In(p));
        }

        public override void Dispose()
        {
            mat.Dispose();
        }
    }
}
