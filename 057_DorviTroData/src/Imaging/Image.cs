using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.ConstrainedExecution;
using DorviTro.Core.Diagnostics;
using OpenCvSharp;
using Math = System.Math;
using Size = System.Drawing.Size;

namespace DorviTro.Data.Imaging
{
	/// <summary>
	/// This class has the same objective than OpenCv's IplImage but is desinged to be used internally by the framework.
	/// The interface is not compatible with OpenCV in order to solve some alignments and coding issues. Also, the class provides a
	/// simplified way to access the image properties and data.
	/// The class provide some mechanism in order to convert the class to a IplImage and vice versa
	/// </summary>
	public partial class Image : CriticalFinalizerObject, IDisposable, ICloneable
	{
		/// <summary>
		/// Channel Sorting options
		/// </summary>
		public enum ChannelSorting
		{
			Standard,
			BGR,
			BGRA,
			Grayscale,
		}

		/// <summary>
		/// These strings match Type.ToString() output and are the keys for the switch statements on
		/// ImageType.
		/// </summary>
		private struct ImageTypes
		{
			public const string ByteImage = "System.Byte";
			public const string UInt16Image = "System.UInt16";
			public const string UInt32Image = "System.UInt32";
			public const string FloatImage = "System.Single";
			public const string UInt64Image = "System.UInt64";
		}

		private Type imageType;
		private IplImage iplImage;
		private Bitmap bitmap;
		// This field is used only for handling the image header creation in non-standard format. this is a temporary solution
		private ImageMemoryStorageHeader memoryHeader;

		// This variable is used to tell if method Dispose has been called previously.
		private bool disposed;

		// Native allocation size reported to the GC, removed again on dispose.
		private long memoryPressure;

		private string imageName = string.Empty;

		/// <summary>
		/// The TimeStamps dictonary contains all the timestamps generated for that image
		/// </summary>
		public Dictionary<string, DateTime> TimeStamps
		{
			// This returns the live dictionary, not a copy, so changes made by callers apply to
			// this image.
			get { return _timeStamps; }
		}

		/// <summary>
		/// Copy all time stamps from source to this image
		/// </summary>
		public void CopyTimeStamps(Image source)
		{
			if (source == null)
			{
				return;
			}
			// Keys present in both images take the source value; keys only in this image are kept.
			foreach (var kp in source.TimeStamps)
			{
				_timeStamps[kp.Key] = kp.Value;
			}
		}

		/// <summary>
		/// Add a new timestamp to the image. If the key already exist, the old value is replaced
		/// </summary>
		public void AddTimestamp(string timestamp, DateTime time)
		{
			_timeStamps[timestamp] = time;
		}

		/// <summary>
		/// Add a new timestamp to the image using DateTime.Now. If the key already exist, the old value is replaced
		/// </summary>
		public void AddTimestamp(string timestamp)
		{
			AddTimestamp(timestamp, DateTime.Now);
		}

		/// <summary>
		/// Image name used to identify the image.
		/// It doesn't exist into the actual code. It's created for debbuging purposes.
		/// </summary>
		public string ImageName
		{
			get { return imageName; }
			set { imageName = value; }
		}

		private Dictionary<string, DateTime> _timeStamps = new Dictionary<string, DateTime>();

		public Type ImageType
		{
			get
			{
				CheckDisposed();
				return imageType;
			}
		}

		/// <summary>
		/// The image size
		/// </summary>
		public Size Size
		{
			get
			{
				CheckDisposed();
				return new Size(Width, Height);
			}
		}

		/// <summary>
		/// The image width
		/// </summary>
		public int Width
		{
			get
			{
				CheckDisposed();
				return iplImage.Width;
			}
		}

		/// <summary>
		/// The image width in bytes
		/// </summary>
		public int WidthStep
		{
			get
			{
				CheckDisposed();
				return iplImage.WidthStep;
			}
		}

		/// <summary>
		/// The image height
		/// </summary>
		public int Height
		{
			get
			{
				CheckDisposed();
				return iplImage.Height;
			}
		}

		/// <summary>
		/// The number of bits per channel
		/// </summary>
		public int BitsPerChannel
		{
			get
			{
				CheckDisposed();
				return 8;
			}
		}

		/// <summary>
		/// The number of bytes per channel
		/// </summary>
		public int BytesPerChannel
		{
			get
			{
				CheckDisposed();
				return 1;
			}
		}

		/// <summary>
		/// The number of channels
		/// </summary>
		public int Channels
		{
			get
			{
				CheckDisposed();
				return iplImage.NChannels;
			}
		}

		/// <summary>
		/// The image length. (width step + pixels alignment) * height
		/// </summary>
		public int Length
		{
			// WidthStep includes row padding, so the padding is counted too. For example, a
			// WidthStep of 12 for a 10-pixel row gives 60 for 5 rows.
			get { return iplImage.WidthStep * iplImage.Height; }
		}

		/// <summary>
		/// Whether the pixel values are interleaved in the channel or not
		/// </summary>
		public bool ChannelsInterleaved
		{
			get { return true; }
		}

		/// <summary>
		/// An IntPtr containing the pixels values
		/// </summary>
		unsafe public IntPtr Data
		{
			get
			{
				CheckDisposed();
				return new IntPtr(iplImage.ImageDataPtr);
			}
		}

		unsafe public IntPtr ChannelData(int channel)
		{
			CheckDisposed();
			// Channels are interleaved, so the offset is BytesPerChannel*channel bytes from Data.
			// Channel 0 returns Data itself, and channel 2 starts 2 bytes further on.
			return new IntPtr((void*) (Data + BytesPerChannel*channel));
		}

		/// <summary>
		/// Return the information of one pixel
		/// </summary>
		public object[] GetPixel(int x, int y)
		{
			// Get2D takes row then column, hence (y, x).
			var scalar = iplImage.Get2D(y, x);
			// The array has one entry per channel. At most four are filled from the scalar.
			var result = new object[Channels];
			if (Channels >= 1)
			{
				result[0] = scalar[0];
			}
			if (Channels >= 2)
			{
				result[1] = scalar[1];
			}
			if (Channels >= 3)
			{
				result[2] = scalar[2];
			}
			if (Channels >= 4)
			{
				result[3] = scalar[3];
			}
			return result;
		}

		/// <summary>
		/// Make a deep copy (create a new instance with the same values) of the current image
		/// </summary>
		public Image Clone()
		{
			CheckDisposed();
			return new Image(this);
		}

		public Image(int width, int height, int bitsPerChannelAndPixel, int numberChannels, bool channelsInterleaved, ChannelSorting channelOrder, Type imageType, IntPtr data)
		{
			if (imageType == null)
			{
				throw new ArgumentNullException("imageType", "Cannot create image. Type is null");
			}
			// Only byte pixels that are interleaved at 8 bits are accepted; every other
			// combination throws before any native buffer is allocated.
			if (imageType != typeof (byte))
			{
				throw new ArgumentException("Cannot create image. Type " + imageType.ToString() + " is not allowed",
				                            "imageType");
			}
			if (!channelsInterleaved)
			{
				throw new Exception("Cannot create image. Channels are not interleaved");
			}
			if (bitsPerChannelAndPixel != 8)
			{
				throw new Exception("Cannot create image. Bitdepth is not U8");
			}
			iplImage = new IplImage(width, height, BitDepth.U8, numberChannels);
			// With IntPtr.Zero nothing is copied and the new buffer keeps whatever it was
			// allocated with.
			if (data != IntPtr.Zero)
			{
				iplImage.CopyPixelData(data);
			}
			this.imageType = imageType;
		}

		public Image(int width, int height, int bitsPerChannelAndPixel, int numberChannels, bool channelsInterleaved, ChannelSorting channelOrder, IntPtr data)
			: this(width, height, bitsPerChannelAndPixel, numberChannels, channelsInterleaved, channelOrder, typeof (byte), data)
		{
		}

		public enum PredefinedHeaders
		{
			None,
			HRgbByte,
			IplBgrByte,
			BitmapRGBByte
		}

		/// <summary>
		/// Create a new image using a image header
		/// </summary>
		public Image(int width, int height, PredefinedHeaders predefinedHeader, IntPtr data)
		{
			// Only IplBgrByte is accepted. It always gives a 3-channel 8-bit image.
			if (predefinedHeader != PredefinedHeaders.IplBgrByte)
			{
				throw new Exception("Cannot create image. Bitdepth is not U8");
			}
			iplImage = new IplImage(width, height, BitDepth.U8, 3);
			if (data != IntPtr.Zero)
			{
				iplImage.CopyPixelData(data);
			}
			imageType = typeof (byte);
		}

		public Image(int width, int height, int bitsPerChannelAndPixel, int numberChannels, bool channelsInterleaved, ChannelSorting channelOrder) :
			this(width, height, bitsPerChannelAndPixel, numberChannels, channelsInterleaved, channelOrder, typeof (byte))
		{
		}

		public Image(int width, int height, int bitsPerChannelAndPixel, int numberChannels, bool channelsInterleaved, ChannelSorting channelOrder, Type imageType) :
			this(width, height, bitsPerChannelAndPixel, numberChannels, channelsInterleaved, channelOrder, imageType, IntPtr.Zero)
		{
		}

		/// <summary>
		/// Create a new instance
		/// </summary>
		/// <param name="image">Source image to initialize the properties and data</param>
		/// <param name="cloneImageData">if true the image data are cloned-> copied in the new image</param>
		public Image(Image image, bool cloneImageData)
		{
			iplImage = new IplImage(image.Width, image.Height, image.iplImage.Depth, image.iplImage.NChannels);
			imageType = image.imageType;
			// Reports the native allocation to the GC so that collection is scheduled with its
			// size taken into account.
			memoryPressure = iplImage.ImageSize;
			GC.AddMemoryPressure(memoryPressure);
			if (cloneImageData)
			{
				// The ROI is reset first so that the whole source is copied. As a side effect, any
				// ROI on the source is cleared.
				image.iplImage.ResetROI();
				image.iplImage.Copy(iplImage);
			}
		}

		/// <summary>
		/// Create a new instance of the image cloning image data
		/// </summary>
		/// <param name="image">Source image to initialize the properties and data</param>
		public Image(Image image) : this(image, true)
		{
		}

		/// <summary>
		/// Create a new instance of the image with a size, depth (bpc), channels and image type. The channels data are interleaved, and the channel sorting is set to BGRA.
		/// </summary>
		public Image(Size size, int bitsPerChannel, int channels, Type imageType) : this(size.Width, size.Height, bitsPerChannel, channels, true, ChannelSorting.BGRA, imageType)
		{
		}

		/// <summary>
		/// Create a new instance of the image with a size, depth (bpc), channels. The channels data are interleaved, the image type is set to System.Byte and the channel sorting is set to BGRA.
		/// </summary>
		public Image(Size size, int bitsPerChannel, int channels) : this(size.Width, size.Height, bitsPerChannel, channels, true, ChannelSorting.BGRA)
		{
		}

		/// <summary>
		/// Create a new instance of the image with a width, height, depth (bpc), channels and image type. The channels data are interleaved, and the channel sorting is set to BGRA.
		/// </summary>
		public Image(int width, int height, int bitsPerChannel, int channels, Type imageType) : this(width, height, bitsPerChannel, channels, true, ChannelSorting.BGRA, imageType)
		{
		}

		/// <summary>
		/// Create a new instance of the image with a width, height, and channels. The channels data are interleaved, the image type is set to System.Byte, the channel sorting is set to BGRA and bitsPerChanel is 8.
		/// </summary>
		public Image(int width, int height, Type imageType, int channels) : this(width, height, 8, channels)
		{
		}

		/// <summary>
		/// Create a new instance of the image with a size, depth (bpc), channels. The channels data are interleaved, the image type is set to System.Byte, the channel sorting is set to BGRA and bitsPerChanel is 8.
		/// </summary>
		public Image(int width, int height, int bitsPerChannel, int channels) : this(width, height, bitsPerChannel, channels, true, ChannelSorting.BGRA)
		{
		}

		/// <summary>
		/// Wraps the given IplImage without copying it. Disposing this Image disposes that
		/// IplImage. imageType is not set here, so ImageType returns null for images built this
		/// way.
		/// </summary>
		public Image(IplImage image)
		{
			iplImage = image;
		}

		public static implicit operator IplImage(Image img)
		{
			// Null maps to null. Otherwise the wrapped instance itself is returned, not a copy.
			return img == null ? null : img.iplImage;
		}

		public static implicit operator Image(IplImage img)
		{
			return new Image(img);
		}

		public Bitmap ToBitmap()
		{
			return BitmapConverter.ToBitmap(iplImage);
		}

		public Bitmap ToBitmap(Color[] lut)
		{
			return ToBitmap(lut, 0);
		}

		unsafe public Bitmap ToBitmap(Color[] lut, int channel)
		{
			CheckDisposed();
			Bitmap bitmap = null;

			// Serializes bitmap conversions on the same instance.
			lock (lockBmp)
			{
				var channelData = ChannelData(channel);
				if (channelData != IntPtr.Zero)
				{
					switch (BytesPerChannel)
					{
						case 1:
							bitmap = new Bitmap(Width, Height, PixelFormat.Format8bppIndexed);
							var imgRect = new Rectangle(new Point(), Size);
							var bmpData = bitmap.LockBits(imgRect, ImageLockMode.WriteOnly, bitmap.PixelFormat);

							if (Channels == 1 && bmpData.Stride == Length)
							{
								Api.CopyMemory(bmpData.Scan0, Data, Length);
							}
							else
							{
								// Copies row by row, taking the chosen channel of each pixel,
								// and advances each pointer by its own stride so that padding
								// on either side is skipped.
								var srcPtr = (byte*) channelData.ToPointer();
								var dstPtr = (byte*) bmpData.Scan0.ToPointer();
								int srcStep = WidthStep, dstStep = bmpData.Stride, pixStep = Channels, width = Width;
								for (var y = 0; y < Height; y++)
								{
									for (var x = 0; x < width; x++)
									{
										dstPtr[x] = srcPtr[x*pixStep];
									}
									srcPtr += srcStep;
									dstPtr += dstStep;
								}
							}
							bitmap.UnlockBits(bmpData);
							// Palette returns a copy, so it has to be assigned back for the LUT to
							// take effect. The LUT may hold at most as many entries as the
							// palette, or CopyTo throws.
							var colorPal = bitmap.Palette;
							lut.CopyTo(colorPal.Entries, 0);
							bitmap.Palette = colorPal;
							break;
					}
				}
			}
			return bitmap;
		}

		/// <summary>
		/// Returns null for a null bitmap or an unhandled pixel format. Handled formats always give
		/// a 1-channel 8-bit image.
		/// </summary>
		unsafe public static Image FromBitmap(Bitmap bitmap)
		{
			Image image = null;

			if (bitmap != null)
			{
				switch (bitmap.PixelFormat)
				{
					case PixelFormat.Format8bppIndexed:
						image = new Image(bitmap.Width, bitmap.Height, 8, 1);
						var imgRect = new Rectangle(new Point(), image.Size);
						var bmpData = bitmap.LockBits(imgRect, ImageLockMode.ReadOnly, bitmap.PixelFormat);
						if (bmpData.Stride == image.Length)
						{
							Api.CopyMemory(image.Data, bmpData.Scan0, image.Length);
						}
						else
						{
							var dstPtr = (byte*) image.Data.ToPointer();
							var srcPtr = (byte*) bmpData.Scan0.ToPointer();
							int dstStep = image.WidthStep, srcStep = bmpData.Stride;
							for (var y = 0; y < image.Height; y++)
							{
								Api.CopyMemory(dstPtr, srcPtr, image.Width);
								dstPtr += dstStep;
								srcPtr += srcStep;
							}
						}
						bitmap.UnlockBits(bmpData);
						break;
					case PixelFormat.Format24bppRgb:
						image = new Image(bitmap.Width, bitmap.Height, 8, 1);
						var imgRect2 = new Rectangle(new Point(), image.Size);
						var bmpData2 = bitmap.LockBits(imgRect2, ImageLockMode.ReadOnly, bitmap.PixelFormat);
						var dstPtr2 = (byte*) image.Data.ToPointer();
						var srcPtr2 = (byte*) bmpData2.Scan0.ToPointer();
						int dstStep2 = image.WidthStep, srcStep2 = bmpData2.Stride;
						for (var y = 0; y < image.Height; y++)
						{
							for (var x = 0; x < image.Width; x++)
							{
								// Format24bppRgb stores bytes in B, G, R order, so offset x*3
								// takes the blue byte.
								dstPtr2[x] = *(srcPtr2 + x*3);
							}
							dstPtr2 += dstStep2;
							srcPtr2 += srcStep2;
						}
						bitmap.UnlockBits(bmpData2);
						break;
					case PixelFormat.Format32bppArgb:
						image = new Image(bitmap.Width, bitmap.Height, 8, 1);
						var imgRect3 = new Rectangle(new Point(), image.Size);
						var bmpData3 = bitmap.LockBits(imgRect3, ImageLockMode.ReadOnly, bitmap.PixelFormat);
						var dstPtr3 = (byte*) image.Data.ToPointer();
						var srcPtr3 = (byte*) bmpData3.Scan0.ToPointer();
						int dstStep3 = image.WidthStep, srcStep3 = bmpData3.Stride;
						for (var y = 0; y < image.Height; y++)
						{
							for (var x = 0; x < image.Width; x++)
							{
								// Format32bppArgb stores bytes in B, G, R, A order, so offset +1
								// takes the green byte.
								dstPtr3[x] = srcPtr3[x*4 + 1];
							}
							dstPtr3 += dstStep3;
							srcPtr3 += srcStep3;
						}
						bitmap.UnlockBits(bmpData3);
						break;
				}
			}
			return image;
		}

		/// <summary>
		/// The IplImage is released only when disposing is true. The flag is set on both paths, so
		/// accessors that call CheckDisposed throw afterwards.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if (disposed)
			{
				return;
			}

			if (disposing)
			{
				if (iplImage != null)
				{
					iplImage.Dispose();
					iplImage = null;
				}
			}
			if (memoryPressure > 0)
			{
				GC.RemoveMemoryPressure(memoryPressure);
				memoryPressure = 0;
			}
			disposed = true;
		}

		~Image()
		{
			// Call Dispose with false. Since we're in the destructor, and we don't
			// need explicitly release other objects. Only unmanaged resources.
			Dispose(false);
		}

		//Implement IDisposable.
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected void CheckDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException("Image");
			}
		}

		private object lockBmp = new object();

		#region ICloneable Members

		/// <summary>
		/// Make a deep copy (create a new instance with the same values) of the current image
		/// </summary>
		object ICloneable.Clone()
		{
			CheckDisposed();
			return Clone();
		}

		#endregion

		/// <summary>
		/// Save the current image instance in a file in the specified
		/// filepath
		/// </summary>
		/// <param name="fileName">Absolute path where the image will be saved</param>
		public void SaveImage(string fileName)
		{
			try
			{
				// Errors are only traced, and the caller gets no indication that the save failed.
				iplImage.SaveImage(fileName);
			}
			catch (Exception ex)
			{
				Trace.Write(ex);
			}
		}

		public static Image Read(string filepath)
		{
			// The IplImage is wrapped through the implicit conversion, so ImageType of the result
			// is null.
			return new IplImage(filepath);
		}

		unsafe public Image Resize8Bits(Rectangle srcRoi, Size dstSize)
		{
			// The output is clipped to the smaller of the ROI and the requested size. A 200x100
			// ROI with dstSize 150x150 gives 150x100.
			var dstImgSize = new Size(Math.Min(srcRoi.Width, dstSize.Width), Math.Min(srcRoi.Height, dstSize.Height));
			var dstImage = new Image(dstImgSize, 8, 1);
			// Pre-fills with 0x7F so that pixels the resize does not write are mid-gray. For types
			// other than byte, this gray image is what is returned.
			for (var i = 0; i < dstImage.Length; i++)
			{
				((byte*) dstImage.Data.ToPointer())[i] = 0x7F;
			}
			switch (PixelTypeName())
			{
				case ImageTypes.ByteImage:
					var srcImgSize = new ipp.IppiSize(Width, Height);
					// The scale is ROI size over full image size: a 200-wide ROI on a 400-wide
					// image gives 0.5.
					var hScale = (double) srcRoi.Width/Width;
					var vScale = (double) srcRoi.Height/Height;
					var xDstRoi = new ipp.IppiRect((int) (-srcRoi.X/hScale), (int) (-srcRoi.Y/vScale), (int) (srcRoi.Width/hScale), (int) (srcRoi.Height/vScale));
					ipp.ip.ippiResize_8u_C1R(
						(byte*) Data.ToPointer(), srcImgSize, WidthStep, xDstRoi,
						(byte*) dstImage.Data.ToPointer(), dstImage.WidthStep, new ipp.IppiSize(dstImage.Width, dstImage.Height),
						hScale, vScale,
						(int) ipp.IppInterType.ippLinear);
					break;
			}

			return dstImage;
		}

		unsafe public Image Transform(Rectangle srcRoi, Size dstSize)
		{
			double srcWidth = Width, srcHeight = Height;
			var srcRoiWidth = (double) srcRoi.Width;
			var srcRoiHeight = (double) srcRoi.Height;
			double hScale = srcRoiWidth/srcWidth;
			double vScale = srcRoiHeight/srcHeight;
			var translationMatrix = new double[2, 3];
			translationMatrix[0, 0] = hScale;
			translationMatrix[0, 1] = 0;
			// The offset is the ROI origin plus half a scaled pixel. With X=50 and hScale 0.25 the
			// offset is 50.125.
			translationMatrix[0, 2] = srcRoi.X + 0.5*hScale;
			translationMatrix[1, 0] = 0;
			translationMatrix[1, 1] = vScale;
			translationMatrix[1, 2] = srcRoi.Y + 0.5*vScale;
			ipp.IppInterType transformType;
			// Supersampling is chosen whenever either axis shrinks; otherwise linear interpolation
			// is used.
			if (hScale < 1.0 || vScale < 1.0)
				transformType = ipp.IppInterType.ippSupersample;
			else
				transformType = ipp.IppInterType.ippLinear;
			return Transform(dstSize, translationMatrix, (int) transformType);
		}

		/// <summary>
		/// A new dstSize image whose pixel x, y shows this image at matrix * (x, y, 1), the centre of that
		/// pixel in source coordinates. ippSupersample averages the source pixels one destination pixel
		/// covers, ippLinear interpolates between the four nearest. Points outside this image give 0.
		/// </summary>
		unsafe public Image Transform(Size dstSize, double[,] matrix, int interpolation)
		{
			CheckDisposed();
			var dest = new Image(dstSize.Width, dstSize.Height, 8, Channels);
			var srcPtr = (byte*) Data.ToPointer();
			var dstPtr = (byte*) dest.Data.ToPointer();
			int channels = Channels, srcStep = WidthStep, dstStep = dest.WidthStep;
			// Extent of one destination pixel in the source.
			double extentX = Math.Abs(matrix[0, 0]) + Math.Abs(matrix[0, 1]);
			double extentY = Math.Abs(matrix[1, 0]) + Math.Abs(matrix[1, 1]);
			for (var y = 0; y < dstSize.Height; y++)
			{
				for (var x = 0; x < dstSize.Width; x++)
				{
					double sx = matrix[0, 0]*x + matrix[0, 1]*y + matrix[0, 2];
					double sy = matrix[1, 0]*x + matrix[1, 1]*y + matrix[1, 2];
					if (sx < 0 || sy < 0 || sx >= Width || sy >= Height)
					{
						continue;
					}
					for (var c = 0; c < channels; c++)
					{
						double value;
						if (interpolation == (int) ipp.IppInterType.ippSupersample)
						{
							int x0 = Math.Max(0, (int) Math.Floor(sx - extentX/2)), x1 = Math.Min(Width, Math.Max(x0 + 1, (int) Math.Ceiling(sx + extentX/2)));
							int y0 = Math.Max(0, (int) Math.Floor(sy - extentY/2)), y1 = Math.Min(Height, Math.Max(y0 + 1, (int) Math.Ceiling(sy + extentY/2)));
							double sum = 0;
							for (var j = y0; j < y1; j++)
							{
								for (var i = x0; i < x1; i++)
								{
									sum += srcPtr[j*srcStep + i*channels + c];
								}
							}
							value = sum/((x1 - x0)*(y1 - y0));
						}
						else
						{
							// Pixel centres lie at .5, so the four nearest pixels surround (sx - 0.5, sy - 0.5).
							double px = Math.Max(0, Math.Min(Width - 1, sx - 0.5)), py = Math.Max(0, Math.Min(Height - 1, sy - 0.5));
							int i0 = (int) px, j0 = (int) py, i1 = Math.Min(i0 + 1, Width - 1), j1 = Math.Min(j0 + 1, Height - 1);
							double fx = px - i0, fy = py - j0;
							value = (srcPtr[j0*srcStep + i0*channels + c]*(1 - fx) + srcPtr[j0*srcStep + i1*channels + c]*fx)*(1 - fy)
							        + (srcPtr[j1*srcStep + i0*channels + c]*(1 - fx) + srcPtr[j1*srcStep + i1*channels + c]*fx)*fy;
						}
						dstPtr[y*dstStep + x*channels + c] = (byte) (value + 0.5);
					}
				}
			}
			return dest;
		}

		unsafe public Image To8Bits(int min, int max, int channel)
		{
			CheckDisposed();
			var dest = new Image(Width, Height, 8, 1);
			// levels holds input levels and values the output values, and the two lists always
			// grow in pairs. For min 20 and max 200 they become levels [0,20,200,255] and values
			// [0,0,255,255]. Inputs at or below 20 go to 0, at or above 200 go to 255, and 110
			// maps to about 127. With min at or below 0 and max at or above 255, the mapping is
			// the identity.
			var levels = new List<int>();
			var values = new List<int>();
			levels.Add(0);
			values.Add(0);
			if (0 < min)
			{
				levels.Add(min);
				values.Add(0);
			}
			values.Add(255);
			switch (PixelTypeName())
			{
				case ImageTypes.ByteImage:
					if (max < 255)
					{
						levels.Add(max);
						values.Add(255);
					}
					levels.Add(255);
					var levelsA = levels.ToArray();
					var valuesA = values.ToArray();
					fixed (int* pLevels = &levelsA[0], pValues = &valuesA[0])
					{
						ipp.ip.ippiLUT_Linear_8u_C1R((byte*) Data.ToPointer(), WidthStep, (byte*) dest.Data.ToPointer(), dest.WidthStep, new ipp.IppiSize(dest.Width, dest.Height), pValues, pLevels, valuesA.Length);
					}
					break;
				case ImageTypes.UInt16Image:
					if (max < UInt16.MaxValue)
					{
						levels.Add(max);
						values.Add(UInt16.MaxValue);
					}
					levels.Add(UInt16.MaxValue);
					var levelsB = levels.ToArray();
					var valuesB = values.ToArray();
					var stepW = WidthStep;
					var imgSize = new ipp.IppiSize(dest.Width, dest.Height);
					// tmp receives the stretched 16-bit result, which is then converted down into
					// dest.
					using (var tmp = new Image(this, false))
					{
						fixed (int* pLevels = &levelsB[0], pValues = &valuesB[0])
						{
							ipp.ip.ippiLUT_Linear_16u_C1R((UInt16*) Data.ToPointer(), stepW, (UInt16*) tmp.Data.ToPointer(), stepW, imgSize, pValues, pLevels, valuesB.Length);
							ipp.ip.ippiConvert_16u8u_C1R((UInt16*) tmp.Data.ToPointer(), stepW, (byte*) dest.Data.ToPointer(), dest.WidthStep, imgSize);
						}

						// Keeps tmp reachable until the native calls using its raw pointer have
						// finished.
						GC.KeepAlive(tmp);
					}
					break;
			}

			return dest;
		}

		private string PixelTypeName()
		{
			if (ImageType != null)
			{
				return ImageType.ToString();
			}
			if (iplImage.Depth == BitDepth.U8)
			{
				return ImageTypes.ByteImage;
			}
			if (iplImage.Depth == BitDepth.U16)
			{
				return ImageTypes.UInt16Image;
			}
			return string.Empty;
		}

		private Type CheckImageType(Type imageType)
		{
			// Only byte and UInt16 value types pass. Anything else throws ArgumentException.
			if (!imageType.IsValueType)
			{
				throw new ArgumentException(string.Format("Image Type:{0} is not value type", imageType.ToString()));
			}
			switch (imageType.ToString())
			{
				case ImageTypes.ByteImage:
				case ImageTypes.UInt16Image:
					break;
				default:
					throw new ArgumentException(string.Format("Image Type:{0} is not supported", imageType.ToString()));
			}
			return imageType;
		}

		private Type BitsPerChannelToType(int bitsPerChannel)
		{
			// This rounds bits up to whole bytes: 12 bits gives 2 and so UInt16. Integer division
			// truncates toward zero, so 0 still gives 1 and byte, while values below -7 or above
			// 64 throw.
			switch ((bitsPerChannel - 1)/8 + 1)
			{
				case 1:
					return typeof (byte);
				case 2:
					return typeof (UInt16);
				case 3:
				case 4:
					return typeof (UInt32);
				case 5:
				case 6:
				case 7:
				case 8:
					return typeof (UInt64);
				default:
					throw new ArgumentException(string.Format("Bits per channel[{0}]", bitsPerChannel));
			}
		}

		private int TypeToBitsPerChannel(Type imageType)
		{
			var bpc = 8;
			if (!imageType.IsValueType)
			{
				throw new ArgumentException("The Image Type is not a number");
			}
			if (imageType == typeof (byte))
			{
				bpc = 8;
			}
			else if (imageType == typeof (UInt16))
			{
				bpc = 16;
			}
			else if (imageType == typeof (UInt32) || imageType == typeof (float))
			{
				bpc = 32;
			}
			else
			{
				// Any other value type, such as double or a struct, falls through to 64.
				bpc = 64;
			}
			return bpc;
		}
	}
}
