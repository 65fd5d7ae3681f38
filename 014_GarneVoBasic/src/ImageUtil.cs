using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace GarneVo.Basic
{
	/// <summary>
	/// This class make some funtion to load an draw an picture from an file
	/// like *.bmp or *.ico to an HBITMAP Handle to show those via SDK in TFT_LCD
	/// </summary>
	public class ImageUtil
	{
		/// <summary>
		/// Holds the only handle this instance owns. Every GetHBITMAP* call deletes it before
		/// creating a new one, so a handle returned earlier is invalid after the next call and must
		/// not be deleted by the caller.
		/// </summary>
		protected IntPtr HBitmap = new IntPtr(0);

		/// <summary>
		/// Releases a handle still held when the object is collected, because GDI handles are not
		/// freed by the garbage collector.
		/// </summary>
		~ImageUtil()
		{
			FreehBitmapHandle();
		}

		/// <summary>
		/// Frees the h bitmap handle.
		/// </summary>
		/// <returns></returns>
		public bool FreehBitmapHandle()
		{
			// Zero means no handle is held; resetting to zero makes repeated calls harmless. The
			// method always returns true.
			if (HBitmap != IntPtr.Zero)
			{
				Gdi32.DeleteObject(HBitmap);
				HBitmap = new IntPtr(0);
			}
			return true;
		}

		/// <summary>
		/// Loads a bitmap from file.
		/// </summary>
		/// <param name="sFile">The file.</param>
		/// <returns></returns>
		public Bitmap LoadBitmapFromFile(string sFile)
		{
			Bitmap bmp;
			try
			{
				// GDI+ keeps the file open for as long as the returned bitmap lives. Any load
				// failure, such as a missing file or an unknown format, yields null.
				bmp = new Bitmap(sFile);
			}
			catch (Exception)
			{
				return null;
			}
			return bmp;
		}

		/// <summary>
		/// Loads an resize image as an bitmap from an file
		/// </summary>
		/// <param name="sFile">filename with path</param>
		/// <param name="nWidth">new with for image</param>
		/// <param name="nHeight">new height for image</param>
		/// <returns></returns>
		public Bitmap LoadBitmapFromFile(string sFile, int nWidth, int nHeight)
		{
			var origin = LoadBitmapFromFile(sFile);
			if (origin == null)
			{
				return null;
			}
			// ScaleBitmap returns the loaded bitmap itself when either size is zero or negative,
			// or when scaling fails.
			var newBitmap = ScaleBitmap(origin, nWidth, nHeight, System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic);
			if (newBitmap != origin)
			{
				origin.Dispose();
			}
			return newBitmap;
		}

		/// <summary>
		/// Loads a bitmap from file and convert it to hBITMAP
		/// </summary>
		/// <param name="sFile">The file.</param>
		/// <returns></returns>
		public IntPtr GetHBITMAPFromFile(string sFile)
		{
			// The old handle is freed first, so a failed load returns IntPtr.Zero rather than the
			// previous image.
			FreehBitmapHandle();
			var bmp = LoadBitmapFromFile(sFile);
			if (bmp != null)
			{
				HBitmap = bmp.GetHbitmap();
				bmp.Dispose();
			}
			return HBitmap;
		}

		/// <summary>
		/// Gets the HBITMAP from file but resize it
		/// </summary>
		/// <param name="sFile">The file to open.</param>
		/// <param name="nWidth">The new width</param>
		/// <param name="nHeight">The new height</param>
		/// <returns></returns>
		public IntPtr GetHBITMAPFromFile(string sFile, int nWidth, int nHeight)
		{
			FreehBitmapHandle();
			var bmp = LoadBitmapFromFile(sFile, nWidth, nHeight);
			if (bmp != null)
			{
				HBitmap = bmp.GetHbitmap();
				bmp.Dispose();
			}
			return HBitmap;
		}

		/// <summary>
		/// Gets the HBITMAP from bitmap resize, the original bitmap wont change
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="nWidth">Width of the n.</param>
		/// <param name="nHeight">Height of the n.</param>
		/// <returns></returns>
		public IntPtr GetHBITMAPFromBitmap(Bitmap source, int nWidth, int nHeight)
		{
			FreehBitmapHandle();
			// Resize is null only when source is null; for a non-positive size it is the source
			// itself.
			var resize = ScaleBitmap(source, nWidth, nHeight, System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic);
			if (resize != null)
			{
				HBitmap = resize.GetHbitmap();
			}
			return HBitmap;
		}

		/// <summary>
		/// Gets the HBITMAP from bitmap.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <returns></returns>
		public IntPtr GetHBITMAPFromBitmap(Bitmap source)
		{
			FreehBitmapHandle();
			// Failures from GetHbitmap are swallowed and the result is then IntPtr.Zero.
			try
			{
				if (source != null)
				{
					HBitmap = source.GetHbitmap();
				}
			}
			catch (Exception)
			{
				// ignored
			}
			return HBitmap;
		}

		/// <summary>
		/// Loads a bitmap from stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns></returns>
		public Bitmap LoadBitmapFromStream(System.IO.Stream stream)
		{
			Bitmap bmp;
			try
			{
				// A bitmap built from a stream needs that stream to stay open for the bitmap's
				// lifetime.
				bmp = new Bitmap(stream);
			}
			catch (Exception)
			{
				return null;
			}
			return bmp;
		}

		/// <summary>
		/// Loads an resize image as an bitmap from an file
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="nWidth">New with for image</param>
		/// <param name="nHeight">New height for image</param>
		/// <returns></returns>
		public Bitmap LoadBitmapFromStream(System.IO.Stream stream, int nWidth, int nHeight)
		{
			var origin = LoadBitmapFromStream(stream);
			if (origin == null)
			{
				return null;
			}
			return ScaleBitmap(origin, nWidth, nHeight, System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic);
		}

		/// <summary>
		/// Gets the HBITMAP stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns></returns>
		public IntPtr GetHBITMAPFromStream(System.IO.Stream stream)
		{
			FreehBitmapHandle();
			var bmp = LoadBitmapFromStream(stream);
			if (bmp != null)
			{
				HBitmap = bmp.GetHbitmap();
			}
			return HBitmap;
		}

		/// <summary>
		/// Gets the HBITMAP stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="nWidth">New with for image</param>
		/// <param name="nHeight">New height for image</param>
		/// <returns></returns>
		public IntPtr GetHBITMAPFromStream(System.IO.Stream stream, int nWidth, int nHeight)
		{
			FreehBitmapHandle();
			var bmp = LoadBitmapFromStream(stream, nWidth, nHeight);
			if (bmp != null)
			{
				HBitmap = bmp.GetHbitmap();
			}
			return HBitmap;
		}

		/// <summary>
		/// Gets the image format extension.
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <returns></returns>
		public static string GetImageFormatExtension(Bitmap bitmap)
		{
			// RawFormat is the format the image was decoded from. Bitmaps created in memory, and
			// formats such as PNG, fall through to "unknown". JPEG yields "jpeg", not "jpg".
			if (bitmap.RawFormat.Equals(ImageFormat.Bmp))
			{
				return "bmp";
			}
			else if (bitmap.RawFormat.Equals(ImageFormat.Gif))
			{
				return "gif";
			}
			else if (bitmap.RawFormat.Equals(ImageFormat.Jpeg))
			{
				return "jpeg";
			}
			else
			{
				return "unknown";
			}
		}

		/// <summary>
		/// Gets the bitmap from clipboard.
		/// </summary>
		/// <returns></returns>
		public Bitmap GetBitmapFromClipboard()
		{
			// Clipboard access requires the calling thread to be STA.
			var iData = System.Windows.Forms.Clipboard.GetDataObject();
			if (iData != null && (iData.GetDataPresent(typeof(Bitmap))))
			{
				return (Bitmap)iData.GetData(typeof(Bitmap));
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Scales the bitmap.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="nWidth">Width of the n.</param>
		/// <param name="nHeight">Height of the n.</param>
		/// <param name="interpolationMode">The interpolation mode.</param>
		/// <returns></returns>
		public static Bitmap ScaleBitmap(Bitmap source, int nWidth, int nHeight, System.Drawing.Drawing2D.InterpolationMode interpolationMode)
		{
			// A non-positive size returns the same instance, not a copy, so callers cannot rely on
			// getting a new object.
			if (nWidth <= 0 || nHeight <= 0)
			{
				return source;
			}
			try
			{
				//Create Bitmap
				var bmpDest = new Bitmap(nWidth, nHeight);
				// Copies the metadata property items so EXIF data survives the resize.
				foreach (var propertyItem in source.PropertyItems)
				{
					bmpDest.SetPropertyItem(propertyItem);
				}

				//Gets a System.Drawing.Graphics object from the new image
				using (var g = Graphics.FromImage(bmpDest))
				{
					g.InterpolationMode = interpolationMode;
					// The whole source is stretched into the target, so the aspect ratio is not
					// preserved unless the caller keeps it.
					g.DrawImage(source, new Rectangle(0, 0, nWidth, nHeight),
						 new Rectangle(0, 0, source.Width, source.Height),
						 GraphicsUnit.Pixel);
				}
				return bmpDest;
			}
			catch (Exception)
			{
				// On any failure the unscaled source instance is returned.
				return source;
			}
		}

		/// <summary>
		/// Scales the bitmap.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="dbScaleFactor">The db scale factor.</param>
		/// <param name="interpolationMode">The interpolation mode.</param>
		/// <returns></returns>
		public static Bitmap ScaleBitmap(Bitmap source, double dbScaleFactor, System.Drawing.Drawing2D.InterpolationMode interpolationMode)
		{
			//Calculate new size to fit
			var nNewWidth = (int)(source.Width * dbScaleFactor);
			// Sizes are truncated, e.g. 101 px * 0.5 = 50.5 -> 50. A factor small enough to give 0
			// returns the source unscaled.
			var nNewHeight = (int)(source.Height * dbScaleFactor);

			//Scale the bitmap
			var scaledBitmap = ImageUtil.ScaleBitmap(source, nNewWidth, nNewHeight, interpolationMode);

			//return
			return scaledBitmap;
		}

		/// <summary>
		/// Scales the bitmap file.
		/// </summary>
		/// <param name="sSourceFilename">The s source filename.</param>
		/// <param name="sDestFilename">The s dest filename.</param>
		/// <param name="dbScaleFactor">The db scale factor.</param>
		/// <param name="interpolationMode">The interpolation mode.</param>
		/// <returns></returns>
		public static bool ScaleBitmapFile(string sSourceFilename, string sDestFilename, double dbScaleFactor, System.Drawing.Drawing2D.InterpolationMode interpolationMode)
		{
			try
			{
				//Load if file
				var sourceBitmap = new Bitmap(sSourceFilename);
				var format = sourceBitmap.RawFormat;

				//Scale the bitmap
				var scaledBitmap = ImageUtil.ScaleBitmap(sourceBitmap, dbScaleFactor, interpolationMode);
				if (scaledBitmap != sourceBitmap)
				{
					sourceBitmap.Dispose();
				}

				//return
				using (scaledBitmap)
				{
					scaledBitmap.Save(sDestFilename, format);
				}
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Crops from bitmap.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="nPosX">The n pos X.</param>
		/// <param name="nPosY">The n pos Y.</param>
		/// <param name="nWidth">Width of the n.</param>
		/// <param name="nHeight">Height of the n.</param>
		/// <returns></returns>
		public static Bitmap CropFromBitmap(Bitmap source, int nPosX, int nPosY, int nWidth, int nHeight)
		{
			//Prepare
			var cropped = new Bitmap(nWidth, nHeight);
			// Source areas outside the image stay transparent, because a new Bitmap starts as
			// all-zero 32bpp ARGB.
			var g = Graphics.FromImage(cropped);

			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

			var dest = new Rectangle(0, 0, nWidth, nHeight);
			var src = new Rectangle(nPosX, nPosY, nWidth, nHeight);

			//Crop
			g.DrawImage(source, dest, src, GraphicsUnit.Pixel);
			g.Dispose();

			//return
			return cropped;
		}

		/// <summary>
		/// Saves as jpeg.
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <param name="sFilename">The s filename.</param>
		/// <returns></returns>
		public static bool SaveAsJpeg(Bitmap bitmap, string sFilename)
		{
			var jpegEncoder = GetEncoder(ImageFormat.Jpeg);

			var QualityEncoderParameter = System.Drawing.Imaging.Encoder.Quality;
			var encoderParameters = new EncoderParameters(1);
			// Quality must be passed as a long (100L); the encoder expects the Long parameter
			// type.
			var encoderParameter = new EncoderParameter(QualityEncoderParameter, 100L);
			encoderParameters.Param[0] = encoderParameter;

			try
			{
				// A null encoder makes Save throw, which is reported as false.
				bitmap.Save(sFilename, jpegEncoder, encoderParameters);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets the encoder.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <returns></returns>
		private static ImageCodecInfo GetEncoder(ImageFormat format)
		{
			// Returns null when no codec matches the format's Guid.
			var codecs = ImageCodecInfo.GetImageDecoders();
			foreach (var codec in codecs)
			{
				if (codec.FormatID == format.Guid)
				{
					return codec;
				}
			}
			return null;
		}

		/// <summary>
		/// rotates the given bitmap by the angle 
		/// </summary>
		/// <param name="image">given bitmap</param>
		/// <param name="angle">given angle</param>
		/// <param name="fillColor">given color, the new bitmap will filled with the color</param>
		/// <param name="resizeBitmap">new bitmap or not</param>
		/// <returns></returns>
		public static Bitmap RotateImage(Image image, float angle, Color fillColor, bool resizeBitmap)
		{
			int newWidth;
			int newHeight;
			// Sizes the canvas to the bounding box of the rotated image. For example, 100x50 at
			// 90°: xPixels=50, yPixels=25, cos=0, sin=1, so halfWidth=25 and halfHeight=50, giving 50x100.
			if (resizeBitmap)
			{
				// get width/height
				var xPixels = image.Width/2;
				var yPixels = image.Height/2;
				// prepare rotation
				var cos = System.Math.Cos(2*System.Math.PI*angle/360f);
				var sin = System.Math.Sin(2*System.Math.PI*angle/360f);
				// rotate the image's corner to calculate bitmap size
				var halfWidth = System.Math.Max(System.Math.Abs(xPixels*cos + yPixels*sin), System.Math.Abs(xPixels*cos - yPixels*sin));
				var halfHeight = System.Math.Max(System.Math.Abs(xPixels*sin - yPixels*cos), System.Math.Abs(xPixels*sin + yPixels*cos));
				newWidth = (int) System.Math.Round(halfWidth + halfWidth);
				newHeight = (int) System.Math.Round(halfHeight + halfHeight);
			}
			else
			{
				newHeight = image.Height;
				newWidth = image.Width;
			}
			// create a new bitmap
			var rotatedBitmap = new Bitmap(newWidth, newHeight);
			using (var graphics = Graphics.FromImage(rotatedBitmap))
			{
				// Canvas areas not covered by the rotated image keep fillColor.
				graphics.Clear(fillColor);

				// calculate the offset 
				var matrix = new System.Drawing.Drawing2D.Matrix();
				// Centres the original on the canvas. Without resizing the offset is 0 and rotated
				// corners are clipped.
				var offsetX = (newWidth - image.Width)/2;
				var offsetY = (newHeight - image.Height)/2;
				matrix.Translate(offsetX, offsetY);

				// rotate matrix at the center
				var center = new Point(image.Width/2, image.Height/2);
				// Prepend applies the rotation about the image centre before the translation, so
				// the image is turned in its own coordinates and then shifted.
				matrix.RotateAt(angle, center, System.Drawing.Drawing2D.MatrixOrder.Prepend);
				graphics.Transform = matrix;

				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

				// draw old image onto new bitmap
				graphics.DrawImage(image, 0, 0, image.Width, image.Height);
			}
			return rotatedBitmap;
		}

		/// <summary>
		/// Rotates onto a transparent canvas sized to the rotated extents, rounded up, by drawing
		/// the image as a parallelogram.
		/// </summary>
		public static Bitmap RotateImage(Image image, float angle)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}

			var w = image.Width;
			var h = image.Height;
			double widthA;
			double widthB;
			double heightA;
			double heightB;

			var picAngle = angle*System.Math.PI/180.0;
			var angleCopy = picAngle;

			// Shifts negative angles up by whole turns so the quadrant tests compare a
			// non-negative value.
			while (angleCopy < 0)
			{
				angleCopy += 2*System.Math.PI;
			}
			// In the first and third quadrants, width comes from cos*w plus sin*h. For example,
			// 100x50 at 30° gives 86.6+25=111.6 by 43.3+50=93.3, so the canvas is 112x94.
			if ((angleCopy >= 0 && angleCopy < System.Math.PI/2) || (angleCopy >= System.Math.PI && angleCopy < 3*System.Math.PI/2))
			{
				widthA = System.Math.Abs(System.Math.Cos(angleCopy))*w;
				heightB = System.Math.Abs(System.Math.Sin(angleCopy))*w;

				heightA = System.Math.Abs(System.Math.Cos(angleCopy))*h;
				widthB = System.Math.Abs(System.Math.Sin(angleCopy))*h;
			}
			else
			{
				widthA = System.Math.Abs(System.Math.Sin(angleCopy))*h;
				heightB = System.Math.Abs(System.Math.Cos(angleCopy))*h;

				heightA = System.Math.Abs(System.Math.Sin(angleCopy))*w;
				widthB = System.Math.Abs(System.Math.Cos(angleCopy))*w;
			}

			var scaleW = widthA + widthB;
			var scaleH = heightA + heightB;

			var iScaleW = (int) System.Math.Ceiling(scaleW);
			var iScaleH = (int) System.Math.Ceiling(scaleH);
			var rotatedBitmap = new Bitmap(iScaleW, iScaleH);

			using (var graphics = Graphics.FromImage(rotatedBitmap))
			{
				Point[] points;
				// DrawImage with three points maps the upper-left, upper-right and lower-left
				// corners of the image; the fourth corner follows from them.
				if (angleCopy >= 0 && angleCopy < System.Math.PI/2)
				{
					points = new[]
								{
									 new Point((int) widthB, 0),
									 new Point(iScaleW, (int) heightB),
									 new Point(0, (int) heightA)
								};
				}
				else if (angleCopy >= System.Math.PI/2 && angleCopy < System.Math.PI)
				{
					points = new[]
								{
									 new Point(iScaleW, (int) heightB),
									 new Point((int) widthA, iScaleH),
									 new Point((int) widthB, 0)
								};
				}
				else if (angleCopy >= System.Math.PI && angleCopy < 3*System.Math.PI/2)
				{
					points = new[]
								{
									 new Point((int) widthA, iScaleH),
									 new Point(0, (int) heightA),
									 new Point(iScaleW, (int) heightB)
								};
				}
				else
				{
					points = new[]
								{
									 new Point(0, (int) heightA),
									 new Point((int) widthB, 0),
									 new Point((int) widthA, iScaleH)
								};
				}
				graphics.DrawImage(image, points);
			}
			return rotatedBitmap;
		}

		/// <summary>
		/// Mirrors the X.
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <returns></returns>
		public static Bitmap MirrorX(Bitmap bitmap)
		{
			if (bitmap == null)
			{
				throw new ArgumentNullException("bitmap");
			}

			// This and the following mirror and rotate methods modify the passed bitmap in place
			// and return the same instance.
			bitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);

			return bitmap;
		}

		/// <summary>
		/// Mirrors the Y.
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <returns></returns>
		public static Bitmap MirrorY(Bitmap bitmap)
		{
			if (bitmap == null)
			{
				throw new ArgumentNullException("bitmap");
			}

			// Rotate180FlipX equals RotateNoneFlipY, a flip top to bottom.
			bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);

			return bitmap;
		}

		/// <summary>
		/// Mirrors the X and Y.
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <returns></returns>
		public static Bitmap MirrorXAndY(Bitmap bitmap)
		{
			if (bitmap == null)
			{
				throw new ArgumentNullException("bitmap");
			}

			bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);

			return bitmap;
		}

		/// <summary>
		/// Flips the image 90°
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <returns></returns>
		public static Bitmap Flip90(Bitmap bitmap)
		{
			if (bitmap == null)
			{
				throw new ArgumentNullException("bitmap");
			}

			// RotateFlipType turns clockwise, so Rotate270FlipNone is a quarter turn
			// counter-clockwise, the opposite of Rotate90.
			bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);

			return bitmap;
		}

		/// <summary>
		/// Flips the image 180°
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <returns></returns>
		public static Bitmap Flip180(Bitmap bitmap)
		{
			if (bitmap == null)
			{
				throw new ArgumentNullException("bitmap");
			}

			// Rotate180FlipNone turns the image half a turn.
			bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);

			return bitmap;
		}

		/// <summary>
		/// Flips the image 270°
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <returns></returns>
		public static Bitmap Flip270(Bitmap bitmap)
		{
			if (bitmap == null)
			{
				throw new ArgumentNullException("bitmap");
			}

			// Rotate90FlipNone is a quarter turn clockwise.
			bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);

			return bitmap;
		}

		/// <summary>
		/// Rotates the internal specified bitmap by the given Degree 90°
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <returns></returns>
		public static Bitmap Rotate90(Bitmap bitmap)
		{
			if (bitmap == null)
			{
				throw new ArgumentNullException("bitmap");
			}

			bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);

			return bitmap;
		}

		/// <summary>
		/// Rotates the internal specified bitmap by the given Degree 180°
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <returns></returns>
		public static Bitmap Rotate180(Bitmap bitmap)
		{
			if (bitmap == null)
			{
				throw new ArgumentNullException("bitmap");
			}

			bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);

			return bitmap;
		}

		/// <summary>
		/// Rotates the internal specified bitmap by the given Degree 270°
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <returns></returns>
		public static Bitmap Rotate270(Bitmap bitmap)
		{
			if (bitmap == null)
			{
				throw new ArgumentNullException("bitmap");
			}

			bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);

			return bitmap;
		}

		/// <summary>
		/// Maps only rotations 0, 90, 180 and 270; any other value, or a negative one, leaves
		/// RotateNoneFlipNone. bMirrorX alone gives a top-to-bottom flip and bMirrorY alone a
		/// left-to-right flip. Both together add 180°, so 180 with both mirrors ends at no change.
		/// </summary>
		public static RotateFlipType GetRotationType(bool bMirrorX, bool bMirrorY, int nRotation)
		{
			var type = RotateFlipType.RotateNoneFlipNone;
			if (bMirrorX && !bMirrorY && nRotation == 0)
			{
				type = RotateFlipType.Rotate180FlipX;
			}
			if (!bMirrorX && bMirrorY && nRotation == 0)
			{
				type = RotateFlipType.RotateNoneFlipX;
			}
			if (bMirrorX && bMirrorY && nRotation == 0)
			{
				type = RotateFlipType.Rotate180FlipNone;
			}
			if (!bMirrorX && !bMirrorY && nRotation > 0)
			{
				switch (nRotation)
				{
					case 90:
						type = RotateFlipType.Rotate90FlipNone;
						break;
					case 180:
						type = RotateFlipType.Rotate180FlipNone;
						break;
					case 270:
						type = RotateFlipType.Rotate270FlipNone;
						break;
				}
			}
			if (bMirrorX && !bMirrorY && nRotation > 0)
			{
				switch (nRotation)
				{
					case 90:
						type = RotateFlipType.Rotate270FlipX;
						break;
					case 180:
						type = RotateFlipType.RotateNoneFlipX;
						break;
					case 270:
						type = RotateFlipType.Rotate90FlipX;
						break;
				}
			}
			if (!bMirrorX && bMirrorY && nRotation > 0)
			{
				switch (nRotation)
				{
					case 90:
						type = RotateFlipType.Rotate90FlipX;
						break;
					case 180:
						type = RotateFlipType.Rotate180FlipX;
						break;
					case 270:
						type = RotateFlipType.Rotate270FlipX;
						break;
				}
			}
			if (bMirrorX && bMirrorY && nRotation > 0)
			{
				switch (nRotation)
				{
					case 90:
						type = RotateFlipType.Rotate270FlipNone;
						break;
					case 180:
						type = RotateFlipType.RotateNoneFlipNone;
						break;
					case 270:
						type = RotateFlipType.Rotate90FlipNone;
						break;
				}
			}
			return type;
		}

		/// <summary>
		/// Rotates the by type.
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <param name="type">The type.</param>
		/// <returns></returns>
		public static Bitmap RotateByType(Bitmap bitmap, RotateFlipType type)
		{
			if (bitmap == null)
			{
				throw new ArgumentNullException("bitmap");
			}

			// Modifies the bitmap in place and returns the same instance.
			bitmap.RotateFlip(type);

			return bitmap;
		}
		/// <summary>
		/// crops the specified image by the given coordinates and size
		/// </summary>
		/// <param name="image">given image</param>
		/// <param name="x">given x-axis value</param>
		/// <param name="y">given y-axis value</param>
		/// <param name="width">given width</param>
		/// <param name="height">given height</param>
		/// <returns></returns>
		public static Bitmap CropImage(Image image, int x, int y, int width, int height)
		{
			//Prepare
			var cropped = new Bitmap(width, height);
			// Same as CropFromBitmap but accepts any Image; the source rectangle is given as
			// coordinates.
			var g = Graphics.FromImage(cropped);

			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

			var dest = new Rectangle(0, 0, width, height);

			//Crop
			g.DrawImage(image, dest, x, y, width, height, GraphicsUnit.Pixel);
			g.Dispose();

			//return
			return cropped;
		}

		/// <summary>
		/// The colour matrix maps each RGB channel c to 1 - c and keeps alpha. The last row is the
		/// added offset, e.g. red 51 becomes 255 - 51 = 204.
		/// </summary>
		public static Bitmap CreateNegative(Image image)
		{

			// The result is always 32bpp ARGB, whatever the source format.
			var negative = new Bitmap(image.Width, image.Height);

			const float invLum = -1f;
			const float full = 1f;

			var colorMatrix = new ColorMatrix(
				 new[]
				 {
					  new[] {invLum, 0, 0, 0, 0},
					  new[] {0, invLum, 0, 0, 0},
					  new[] {0, 0, invLum, 0, 0},
					  new[] {0, 0, 0, full, 0},
					  new[] {full, full, full, 0, full}
				 }
			);

			using (var imageAttributes = new ImageAttributes())
			using (var graphics = Graphics.FromImage(negative))
			{
				imageAttributes.SetColorMatrix(colorMatrix);

				graphics.DrawImage(
					image,
					new Rectangle(0, 0, image.Width, image.Height),
					0,
					0,
					image.Width,
					image.Height,
					GraphicsUnit.Pixel,
					imageAttributes
					);
			}
			return negative;
		}

	}
}
