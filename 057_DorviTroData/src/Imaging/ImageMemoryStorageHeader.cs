using System;

namespace DorviTro.Data.Imaging
{
	/// <summary>
	/// Layout of the pixels of an <see cref="ImageMemoryStorage"/>: size, bits per channel, number of
	/// channels, whether the channels are interleaved (BGRBGR...) or stored one plane after the other
	/// (BB..GG..RR..), and their order.
	/// </summary>
	internal class ImageMemoryStorageHeader
	{
		private readonly int height;
		private readonly int width;
		private readonly int bitsPerChannelAndPixel;
		private readonly int channelsNumber;
		private readonly bool channelsInterleaved;
		private readonly Image.ChannelSorting channelsOrder;

		public ImageMemoryStorageHeader(int height, int width, int bitsPerChannelAndPixel, int channelsNumber, bool channelsInterleaved, Image.ChannelSorting channelsOrder)
		{
			this.height = height;
			this.width = width;
			this.bitsPerChannelAndPixel = bitsPerChannelAndPixel;
			this.channelsNumber = channelsNumber;
			this.channelsInterleaved = channelsInterleaved;
			this.channelsOrder = channelsOrder;
		}

		public int Height
		{
			get { return height; }
		}

		public int Width
		{
			get { return width; }
		}

		public int BitsPerChannelAndPixel
		{
			get { return bitsPerChannelAndPixel; }
		}

		public int ChannelsNumber
		{
			get { return channelsNumber; }
		}

		public bool ChannelsInterleaved
		{
			get { return channelsInterleaved; }
		}

		public Image.ChannelSorting ChannelsOrder
		{
			get { return channelsOrder; }
		}

		public int NumberOfPixel
		{
			get { return width * height; }
		}

		/// <summary>
		/// Bytes of all channels of all pixels, without row padding. 12 bits per channel take 2 bytes.
		/// </summary>
		public int DataLength
		{
			get { return NumberOfPixel * channelsNumber * BytesPerChannel; }
		}

		/// <summary>
		/// Bytes from one pixel to the next within a channel.
		/// </summary>
		public int StepPixel
		{
			get { return channelsInterleaved ? channelsNumber * BytesPerChannel : BytesPerChannel; }
		}

		/// <summary>
		/// Bytes from one channel of a pixel to the next channel of the same pixel.
		/// </summary>
		public int StepChannel
		{
			get { return channelsInterleaved ? BytesPerChannel : NumberOfPixel * BytesPerChannel; }
		}

		/// <summary>
		/// For each channel of the standard order (R, G, B, A) its position in this layout: BGR gives
		/// {2,1,0}, BGRA {2,1,0,3}; Standard and Grayscale keep the order.
		/// </summary>
		public int[] ChannelsMapToStandardOrder
		{
			get
			{
				int[] map = new int[channelsNumber];
				for (int i = 0; i < map.Length; i++)
				{
					map[i] = i;
				}
				if ((channelsOrder == Image.ChannelSorting.BGR || channelsOrder == Image.ChannelSorting.BGRA) && channelsNumber >= 3)
				{
					map[0] = 2;
					map[2] = 0;
				}
				return map;
			}
		}

		/// <summary>
		/// Iterator over the pixels at start, visiting the channels in standard order.
		/// </summary>
		public PixelIterator GetPixelIterator(IntPtr start)
		{
			return new PixelIterator(NumberOfPixel, StepPixel, StepChannel, ChannelsMapToStandardOrder, start);
		}

		private int BytesPerChannel
		{
			get { return (bitsPerChannelAndPixel + 7) / 8; }
		}
	}
}
