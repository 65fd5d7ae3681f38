// Stand-in helpers for OpenCvSharp 2.x: conversions between the 2.x types and OpenCvSharp4 (Mat, element access, error translation).
extern alias cv4;
using System;
using System.IO;
using Cv4 = cv4::OpenCvSharp;

namespace OpenCvSharp
{
    internal static class Interop
    {
        internal static int Round(double v)
        {
            return (int)Math.Round(v, MidpointRounding.AwayFromZero);
        }

        /// <summary>A file name for OpenCV's own file access: backslashes become the separator of this system.</summary>
        internal static string NativePath(string fileName)
        {
            return Path.DirectorySeparatorChar == '/' ? fileName.Replace('\\', '/') : fileName;
        }

        /// <summary>The array an operation works on, or no array for null (optional masks).</summary>
        internal static Cv4.Mat Mat(CvArr arr)
        {
            return arr == null ? null : arr.Arr;
        }

        internal static Cv4.InputArray In(CvArr arr)
        {
            return arr == null ? null : Cv4.InputArray.Create(arr.Arr);
        }

        internal static int DepthCode(BitDepth depth)
        {
            switch (depth)
            {
                case BitDepth.U8: return Cv4.MatType.CV_8U;
                case BitDepth.S8: return Cv4.MatType.CV_8S;
                case BitDepth.U16: return Cv4.MatType.CV_16U;
                case BitDepth.S16: return Cv4.MatType.CV_16S;
                case BitDepth.S32: return Cv4.MatType.CV_32S;
                case BitDepth.F32: return Cv4.MatType.CV_32F;
                case BitDepth.F64: return Cv4.MatType.CV_64F;
                default: throw new OpenCvSharpException("Unsupported depth " + depth);
            }
        }

        internal static BitDepth ToBitDepth(int depthCode)
        {
            switch (depthCode)
            {
                case Cv4.MatType.CV_8U: return BitDepth.U8;
                case Cv4.MatType.CV_8S: return BitDepth.S8;
                case Cv4.MatType.CV_16U: return BitDepth.U16;
                case Cv4.MatType.CV_16S: return BitDepth.S16;
                case Cv4.MatType.CV_32S: return BitDepth.S32;
                case Cv4.MatType.CV_32F: return BitDepth.F32;
                case Cv4.MatType.CV_64F: return BitDepth.F64;
                default: throw new OpenCvSharpException("Unsupported depth code " + depthCode);
            }
        }

        internal static Cv4.MatType ImageType(BitDepth depth, int channels)
        {
            return Cv4.MatType.MakeType(DepthCode(depth), channels);
        }

        /// <summary>C API warp flags: the interpolation in the low bits; without FillOutliers the pixels outside stay as they are.</summary>
        internal static Cv4.InterpolationFlags InterFlags(Interpolation flags)
        {
            return (Cv4.InterpolationFlags)((int)flags & 7);
        }

        internal static Cv4.BorderTypes WarpBorder(Interpolation flags)
        {
            return (flags & Interpolation.FillOutliers) != 0 ? Cv4.BorderTypes.Constant : Cv4.BorderTypes.Transparent;
        }

        internal static Cv4.LineTypes Line(LineType lineType)
        {
            return (Cv4.LineTypes)(int)lineType;
        }

        /// <summary>Runs an OpenCvSharp4 call and reports its OpenCV errors as the 2.x OpenCVException.</summary>
        internal static void Run(Action call)
        {
            try
            {
                call();
            }
            catch (Cv4.OpenCVException e)
            {
                throw new OpenCVException(e.FuncName, e.FileName, e.Line, e.ErrMsg, e);
            }
        }

        internal static T Run<T>(Func<T> call)
        {
            T result = default(T);
            Run(() => { result = call(); });
            return result;
        }

        private static void CheckIndex(Cv4.Mat m, int row, int col)
        {
            if (row < 0 || col < 0 || row >= m.Rows || col >= m.Cols)
            {
                throw new OpenCVException("cvPtr2D", "", 0, "index is out of range", null);
            }
        }

        /// <summary>cvGet2D: all channels of one element.</summary>
        internal static unsafe CvScalar GetElem(Cv4.Mat m, int row, int col)
        {
            CheckIndex(m, row, col);
            byte* p = (byte*)m.Ptr(row, col).ToPointer();
            int depth = m.Depth();
            int cn = Math.Min(m.Channels(), 4);
            var s = new CvScalar();
            for (int i = 0; i < cn; i++)
            {
                s[i] = Read(p, depth, i);
            }
            return s;
        }

        /// <summary>cvSet2D: all channels of one element (saturated for integer types).</summary>
        internal static unsafe void SetElem(Cv4.Mat m, int row, int col, CvScalar value)
        {
            CheckIndex(m, row, col);
            byte* p = (byte*)m.Ptr(row, col).ToPointer();
            int depth = m.Depth();
            int cn = Math.Min(m.Channels(), 4);
            for (int i = 0; i < cn; i++)
            {
                Write(p, depth, i, value[i]);
            }
        }

        /// <summary>cvGetReal2D: the single channel of one element.</summary>
        internal static unsafe double GetReal(Cv4.Mat m, int row, int col)
        {
            CheckIndex(m, row, col);
            if (m.Channels() != 1)
            {
                throw new OpenCVException("cvGetReal2D", "", 0, "cvGetReal* support only single-channel arrays", null);
            }
            return Read((byte*)m.Ptr(row, col).ToPointer(), m.Depth(), 0);
        }

        internal static unsafe void SetReal(Cv4.Mat m, int row, int col, double value)
        {
            CheckIndex(m, row, col);
            if (m.Channels() != 1)
            {
                throw new OpenCVException("cvSetReal2D", "", 0, "cvSetReal* support only single-channel arrays", null);
            }
            Write((byte*)m.Ptr(row, col).ToPointer(), m.Depth(), 0, value);
        }

        private static unsafe double Read(byte* p, int depth, int channel)
        {
            switch (depth)
            {
                case Cv4.MatType.CV_8U: return p[channel];
                case Cv4.MatType.CV_8S: return ((sbyte*)p)[channel];
                case Cv4.MatType.CV_16U: return ((ushort*)p)[channel];
                case Cv4.MatType.CV_16S: return ((short*)p)[channel];
                case Cv4.MatType.CV_32S: return ((int*)p)[channel];
                case Cv4.MatType.CV_32F: return ((float*)p)[channel];
                default: return ((double*)p)[channel];
            }
        }

        private static unsafe void Write(byte* p, int depth, int channel, double v)
        {
            switch (depth)
            {
                case Cv4.MatType.CV_8U: p[channel] = (byte)Saturate(v, byte.MinValue, byte.MaxValue); break;
                case Cv4.MatType.CV_8S: ((sbyte*)p)[channel] = (sbyte)Saturate(v, sbyte.MinValue, sbyte.MaxValue); break;
                case Cv4.MatType.CV_16U: ((ushort*)p)[channel] = (ushort)Saturate(v, ushort.MinValue, ushort.MaxValue); break;
                case Cv4.MatType.CV_16S: ((short*)p)[channel] = (short)Saturate(v, short.MinValue, short.MaxValue); break;
                case Cv4.MatType.CV_32S: ((int*)p)[channel] = (int)Saturate(v, int.MinValue, int.MaxValue); break;
                case Cv4.MatType.CV_32F: ((float*)p)[channel] = (float)v; break;
                default: ((double*)p)[channel] = v; break;
            }
        }

        private static double Saturate(double v, double min, double max)
        {
            v = Math.Round(v, MidpointRounding.ToEven);
            return v < min ? min : (v > max ? max : v);
        }
    }
}
