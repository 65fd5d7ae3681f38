using System;

namespace DorviTro.Data.Imaging
{
	/// <summary>
	/// The pixel iterator
	/// </summary>
	public struct PixelIterator
	{
		#region Construction
		/// <summary>
		/// Constructor where all attributes are specified
		/// </summary>
		/// <param name="numberPixels">outer loop</param>
		/// <param name="stepPixel">outer step, in bytes</param>
		/// <param name="stepChannel">inner step, in bytes</param>
		/// <param name="numberChannels">inner loop</param>
		/// <param name="start">the pointer to the pixel field data</param>
		public PixelIterator(int numberPixels, int stepPixel, int stepChannel, int numberChannels, IntPtr start)
		{
			this.numberPixels = numberPixels;
			this.stepPixel = stepPixel;
			currentChannel = 0;
			currentPixel = 0;

			// Channel offsets are precomputed in bytes. For example, 3 channels with step 1 give
			// {0,1,2}.
			this.stepChannel = new int[numberChannels];

			for(int i = 0; i < numberChannels; i++)
			{
				this.stepChannel[i] = i * stepChannel;
			}

			this.start = start;
		}

		/// <summary>
		/// the constructor with intercalated rgb
		/// </summary>
		/// <param name="numberPixels">outer loop</param>
		/// <param name="stepPixel">outer step, in bytes</param>
		/// <param name="stepChannel">inner step, in channel</param>
		/// <param name="orderChannels">the order of the channel</param>
		/// <param name="start">the pointer to the pixel field data</param>
		public PixelIterator(int numberPixels, int stepPixel, int stepChannel, int[] orderChannels, IntPtr start)
		{
			this.numberPixels = numberPixels;
			this.stepPixel = stepPixel;
			// A copy of the caller's array is scaled, so the caller's order stays as given. For
			// example, order {2,1,0} with step 4 gives {8,4,0}.
			this.stepChannel = (int[])orderChannels.Clone();
			currentChannel = 0;
			currentPixel = 0;

			// the step of the channel in bytes
			for (int i = 0; i < orderChannels.Length; i++)
			{
				this.stepChannel[i] *= stepChannel;
			}

			this.start = start;
		}
		#endregion

		#region Iteration methods
		/// <summary>
		/// increments the pixel index
		/// </summary>
		public void nextPixel()
		{
			// Moving to the next pixel always restarts at the first channel.
			currentChannel = 0;
			currentPixel++;
		}
		/// <summary>
		/// increments the channel index
		/// </summary>
		public void nextChannel()
		{
			currentChannel++;
		}

		/// <summary>
		/// Returns true if we are at the end of the outer loop pixel
		/// </summary>
		public bool EndOfPixel
		{
			get
			{
				return currentPixel >= numberPixels;
			}
		}

		/// <summary>
		/// Returns true if we are at the end of the inner loop (channels)
		/// </summary>
		public bool EndOfChannels
		{
			get
			{
				// This becomes true once every entry of the channel offset table has been visited.
				return currentChannel >= stepChannel.Length;
			}
		}

		/// <summary>
		/// the index pointing to the correct index
		/// </summary>
		public int Index
		{
			get
			{
				// This is a byte offset. For example, step 3, pixel 2, channel offset 1 gives
				// 3*2+1 = 7.
				return stepPixel*currentPixel + stepChannel[currentChannel];
			}
		}
		#endregion
		/// <summary>
		/// Operator Overload for converting to a byte pointer.
		/// This is the fastest way to access the data.
		/// </summary>
		/// <param name="p">the pixel iterator to convert</param>
		public unsafe static implicit operator byte*(PixelIterator p)
		{
			byte* data = (byte*)p.start;
			
			// This is the same offset as Index.
			int ofs = p.stepPixel*p.currentPixel + p.stepChannel[p.currentChannel];

			data = data + ofs;
				
			return data;
		}
		/// <summary>
		/// operator for getting a 32-bit number type
		/// </summary>
		/// <param name="p">the pixel iterator to convert</param>
		public unsafe static implicit operator int*(PixelIterator p)
		{
			int* data = (int*)p.start;
			
			// The offset is in bytes, as for Index, so it is added to a byte pointer. For example,
			// an offset of 8 lands 8 bytes past start.
			data = (int*)((byte*)data + p.stepPixel*p.currentPixel + p.stepChannel[p.currentChannel]);
				
			return data;
		}
		#region Varaibles
		/// <summary>
		/// the number of pixel
		/// </summary>
		private int numberPixels;
		/// <summary>
		/// the pixel step
		/// </summary>
		private int stepPixel;
		/// <summary>
		/// the channel step
		/// </summary>
		private int[] stepChannel;
		/// <summary>
		/// the current channel
		/// </summary>
		private int currentChannel;
		/// <summary>
		/// the current pixel
		/// </summary>
		private int currentPixel;

		/// <summary>
		/// the pointer to the data
		/// </summary>
		public IntPtr start;

		#endregion
	}
}
