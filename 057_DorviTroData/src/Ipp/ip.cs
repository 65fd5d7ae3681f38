// Replaces the Intel IPP C# wrapper (namespace ipp, P/Invoke into the ippi library) that Image calls: the same image work in managed code.
using System;

namespace ipp
{
	public struct IppiSize
	{
		public int width;
		public int height;

		public IppiSize(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public struct IppiRect
	{
		public int x;
		public int y;
		public int width;
		public int height;

		public IppiRect(int x, int y, int width, int height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public enum IppInterType
	{
		ippLinear = 2,
		ippSupersample = 8
	}

	/// <summary>
	/// The ippi functions Image uses, on 1-channel images addressed by pointer and row step in bytes.
	/// </summary>
	public static unsafe class ip
	{
		/// <summary>
		/// Scales srcRoi (clipped to the image) by xFactor, yFactor into pDst, starting at its first pixel;
		/// pixels beyond dstRoiSize or beyond the scaled ROI are left as they are. ippLinear interpolates,
		/// any other mode takes the nearest pixel.
		/// </summary>
		public static void ippiResize_8u_C1R(byte* pSrc, IppiSize srcSize, int srcStep, IppiRect srcRoi,
			byte* pDst, int dstStep, IppiSize dstRoiSize, double xFactor, double yFactor, int interpolation)
		{
			int left = Math.Max(srcRoi.x, 0);
			int top = Math.Max(srcRoi.y, 0);
			int right = Math.Min(srcRoi.x + srcRoi.width, srcSize.width);
			int bottom = Math.Min(srcRoi.y + srcRoi.height, srcSize.height);
			if (right <= left || bottom <= top || xFactor <= 0 || yFactor <= 0)
			{
				return;
			}

			int width = Math.Min(dstRoiSize.width, (int)((right - left) * xFactor));
			int height = Math.Min(dstRoiSize.height, (int)((bottom - top) * yFactor));
			for (int y = 0; y < height; y++)
			{
				// Pixel centres are mapped onto each other.
				double sy = Clamp(top + (y + 0.5) / yFactor - 0.5, top, bottom - 1);
				for (int x = 0; x < width; x++)
				{
					double sx = Clamp(left + (x + 0.5) / xFactor - 0.5, left, right - 1);
					pDst[y * dstStep + x] = interpolation == (int)IppInterType.ippLinear
						? (byte)(Bilinear(pSrc, srcStep, sx, sy, right - 1, bottom - 1) + 0.5)
						: pSrc[(int)(sy + 0.5) * srcStep + (int)(sx + 0.5)];
				}
			}
		}

		/// <summary>
		/// Maps each pixel through the piecewise linear function given by pLevels (inputs, ascending) and
		/// pValues (outputs); values outside [pLevels[0], pLevels[nLevels - 1]) are copied unchanged.
		/// </summary>
		public static void ippiLUT_Linear_8u_C1R(byte* pSrc, int srcStep, byte* pDst, int dstStep, IppiSize roiSize,
			int* pValues, int* pLevels, int nLevels)
		{
			for (int y = 0; y < roiSize.height; y++)
			{
				for (int x = 0; x < roiSize.width; x++)
				{
					int v = pSrc[y * srcStep + x];
					pDst[y * dstStep + x] = (byte)Math.Min(byte.MaxValue, Lut(v, pValues, pLevels, nLevels));
				}
			}
		}

		/// <summary>
		/// As ippiLUT_Linear_8u_C1R for 16-bit pixels; the steps are in bytes.
		/// </summary>
		public static void ippiLUT_Linear_16u_C1R(ushort* pSrc, int srcStep, ushort* pDst, int dstStep, IppiSize roiSize,
			int* pValues, int* pLevels, int nLevels)
		{
			for (int y = 0; y < roiSize.height; y++)
			{
				ushort* src = (ushort*)((byte*)pSrc + y * srcStep);
				ushort* dst = (ushort*)((byte*)pDst + y * dstStep);
				for (int x = 0; x < roiSize.width; x++)
				{
					dst[x] = (ushort)Math.Min(ushort.MaxValue, Lut(src[x], pValues, pLevels, nLevels));
				}
			}
		}

		/// <summary>
		/// Converts 16-bit pixels to 8 bits, saturating values above 255.
		/// </summary>
		public static void ippiConvert_16u8u_C1R(ushort* pSrc, int srcStep, byte* pDst, int dstStep, IppiSize roiSize)
		{
			for (int y = 0; y < roiSize.height; y++)
			{
				ushort* src = (ushort*)((byte*)pSrc + y * srcStep);
				for (int x = 0; x < roiSize.width; x++)
				{
					pDst[y * dstStep + x] = (byte)Math.Min(byte.MaxValue, (int)src[x]);
				}
			}
		}

		private static int Lut(int v, int* pValues, int* pLevels, int nLevels)
		{
			for (int k = 0; k < nLevels - 1; k++)
			{
				if (v >= pLevels[k] && v < pLevels[k + 1])
				{
					return pValues[k] + (v - pLevels[k]) * (pValues[k + 1] - pValues[k]) / (pLevels[k + 1] - pLevels[k]);
				}
			}
			return v;
		}

		private static double Bilinear(byte* pSrc, int srcStep, double sx, double sy, int maxX, int maxY)
		{
			int x0 = (int)sx, y0 = (int)sy;
			int x1 = Math.Min(x0 + 1, maxX), y1 = Math.Min(y0 + 1, maxY);
			double fx = sx - x0, fy = sy - y0;
			double upper = pSrc[y0 * srcStep + x0] * (1 - fx) + pSrc[y0 * srcStep + x1] * fx;
			double lower = pSrc[y1 * srcStep + x0] * (1 - fx) + pSrc[y1 * srcStep + x1] * fx;
			return upper * (1 - fy) + lower * fy;
		}

		private static double Clamp(double value, double min, double max)
		{
			return Math.Max(min, Math.Min(max, value));
		}
	}
}
