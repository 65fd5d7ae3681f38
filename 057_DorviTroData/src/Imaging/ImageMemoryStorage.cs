using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;

using DorviTro.Core.Diagnostics;

namespace DorviTro.Data.Imaging
{
	/// <summary>
	/// Data Class containing the Memory to the Image
	/// </summary>
	internal class ImageMemoryStorage : CriticalFinalizerObject, IDisposable, ICloneable 
	{
		/// <summary>
		/// Constructs a new <see cref="ImageMemoryStorage"/>.
		/// Allocates memory for the data.
		/// </summary>
		/// <param name="dataHeader">the data header</param>
		public ImageMemoryStorage(ImageMemoryStorageHeader dataHeader)
		{
			// The header is stored before the length check, so it is already set if the
			// constructor throws.
			this.dataHeader = dataHeader;

			// Creates IntPtr always non-zero
			dataPtr = Marshal.AllocHGlobal(dataPtr);
			// Negative lengths are rejected before any allocation. A length of zero passes this
			// check.
			if(dataHeader.DataLength < 0) 
			{ 
				throw new ArgumentOutOfRangeException(string.Format("Data Lenght:{0}", dataHeader.DataLength));
			}

			IntPtr tempPtr = Marshal.AllocHGlobal(dataHeader.DataLength);

			if(tempPtr == IntPtr.Zero) 
			{ 
				throw new OutOfMemoryException(string.Format("Data Length:{0}", dataHeader.DataLength));
			}
			// Dispose removes pressure using the header's DataLength at that time, so any later
			// header swap must keep DataLength unchanged.
			GC.AddMemoryPressure(dataHeader.DataLength);

			// The buffer starts zeroed, so any bytes not yet written read as 0.
			Api.ZeroMemory(tempPtr, dataHeader.DataLength );
			dataPtr = tempPtr;

			// This instance allocated the block, so it frees the block on Dispose.
			FreeDataOnDispose = true;
		}


		/// <summary>
		/// Gets or sets a value indicating whether [free data on dispose].
		/// </summary>
		/// <value><c>true</c> if [free data on dispose]; otherwise, <c>false</c>.</value>
		public bool FreeDataOnDispose{get;set;}

		/// <summary>
		/// Constructs a new <see cref="ImageMemoryStorage"/>.
		/// </summary>
		/// <param name="dataHeader">the data header</param>
		/// <param name="data">data pointer</param>
		public ImageMemoryStorage(ImageMemoryStorageHeader dataHeader, IntPtr data)
		{
			this.dataHeader = dataHeader;
			dataPtr = data;
			// A wrapped pointer is also freed on Dispose. Set FreeDataOnDispose to false if the
			// caller keeps ownership of the memory.
			FreeDataOnDispose = true;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Adds or removes a reference.
		/// If the edit goes from one to zero, we must kill myself.
		/// If the counter goes from zero to one, we must protect myself.
		/// </summary>
		public int ReferenceCounter
		{
			get
			{
				return referenceCounter;
			}
			set
			{
				int lastCounter = referenceCounter;
				referenceCounter = value;

				// Only the steps 0 to 1 and 1 to 0 do anything. Setting 2 straight to 0, for
				// example, never disposes.
				if(lastCounter == 0 && referenceCounter == 1)
				{
					// Protect myself via Critical Finalizer
					GC.SuppressFinalize(this);
				}

				// When the count drops from 1 to 0 the buffer is released, and DataPtr reads
				// IntPtr.Zero afterwards.
				if(lastCounter == 1 && referenceCounter == 0)
				{
					Dispose();
				}
			}
		}

		/// <summary>
		/// Returns the pointer to the data.
		/// </summary>
		public IntPtr DataPtr
		{
			get
			{
				return dataPtr;
			}
		}


		/// <summary>
		/// Returns the length of the data in number of bytes
		/// </summary>
		public int Length
		{
			get
			{
				return dataHeader.DataLength;
			}
		}

		/// <summary>
		/// Returns a reference to the data header
		/// </summary>
		public ImageMemoryStorageHeader DataHeader
		{
			get
			{
				return dataHeader;
			}
		}
		/// <summary>
		/// reorder pixel filed channels
		/// </summary>
		/// <param name="interleaved">new interleaved property</param>
		/// <param name="schema">new channel sorting</param>
		public void ChangeHeader(bool interleaved, Image.ChannelSorting schema)
		{
			// Nothing to do when the layout already matches. A single channel has only one
			// possible order.
			if ( 
				dataHeader.ChannelsOrder == schema 
				&& dataHeader.ChannelsInterleaved == interleaved
				)
			{
				return;
			}
			if (
				dataHeader.ChannelsNumber == 1
				)
			{
				return;
			}

			// The new header keeps height, width, bit depth and channel count; only interleaving
			// and order differ. Its DataLength is expected to equal this buffer's length.
			ImageMemoryStorageHeader newDataHeader = new ImageMemoryStorageHeader(dataHeader.Height,dataHeader.Width,dataHeader.BitsPerChannelAndPixel,dataHeader.ChannelsNumber,interleaved,schema);
			
			ImageMemoryStorage imageMemoryStorage = new ImageMemoryStorage(newDataHeader);

			Api.CopyMemory(imageMemoryStorage.DataPtr,dataPtr,newDataHeader.DataLength);

			unsafe
			{
				byte* pSourcePixel = (byte*)imageMemoryStorage.DataPtr;
				byte* pTargetPixel = (byte*)DataPtr;

				int s1pixel = dataHeader.NumberOfPixel;
				int s1numC = dataHeader.ChannelsNumber;
				int s1stepC = dataHeader.StepChannel;
				int s1stepP = dataHeader.StepPixel;
				int[] s1mapC = dataHeader.ChannelsMapToStandardOrder;

				int s2stepC = newDataHeader.StepChannel;
				int s2stepP = newDataHeader.StepPixel;
				int[] s2mapC = newDataHeader.ChannelsMapToStandardOrder;
					
				//now copy the data
				switch(s1numC) 
				{
					case 1:
						for (int pix = 0; pix < s1pixel; pix++) 
						{
							*(pTargetPixel + (pix * s2stepP)) = *(pSourcePixel + (pix * s1stepP));
						}
						break;
					case 3:
						// Start the clock.
				System.Diagnostics.Stopwatch stopWatch = System.Diagnostics.Stopwatch.StartNew();
						// These are the offsets of channels 1 and 2 relative to channel 0. For
						// example, map {2,1,0} with channel step 1 gives {0,-1,-2}.
						int[] mapTarget = new int[]{0, (s2mapC[1]*s2stepC)-(s2mapC[0]*s2stepC), (s2mapC[2]*s2stepC)-(s2mapC[0]*s2stepC)};
				int[] mapSource = new int[]{0, (s1mapC[1]*s1stepC)-(s1mapC[0]*s1stepC), (s1mapC[2]*s1stepC)-(s1mapC[0]*s1stepC)};

				// Both pointers start at channel 0 of pixel 0. Each loop pass then advances them
				// by one whole pixel step.
				pTargetPixel = pTargetPixel + (s2mapC[0] * s2stepC);
				pSourcePixel = pSourcePixel + (s1mapC[0] * s1stepC);
						// Loop while there are more pixels to copy.
						for (int pix = 0; pix < s1pixel; pix++) 
						{
							// This code uses the map of the channel ordering,
							// as well as individual channel step values, to
							//  copy each channel independently.
							*(pTargetPixel + mapTarget[0]) = *(pSourcePixel + mapSource[0]);
							*(pTargetPixel + mapTarget[1]) = *(pSourcePixel + mapSource[1]);
							*(pTargetPixel + mapTarget[2]) = *(pSourcePixel + mapSource[2]);
							pTargetPixel = pTargetPixel + s2stepP;
							pSourcePixel = pSourcePixel + s1stepP;
						}
						stopWatch.Stop();
						break;
					default:
						// Same as above, just with a variable channel count.
						for (int pix = 0; pix < s1pixel; pix++) 
						{ 
							// This is the general case: each channel's byte is found through its
							// map entry times the channel step.
							for (int chan = 0; chan < s1numC; chan++) 
							{
								*(pTargetPixel + ((pix * s2stepP) + (s2mapC[chan] * s2stepC))) = *(pSourcePixel + ((pix * s1stepP) + (s1mapC[chan] * s1stepC)));
							}
						}
						break;
				}
			}

			// This keeps the temporary referenced until the raw pointer loops above are done with
			// its memory.
			GC.KeepAlive(imageMemoryStorage);
			imageMemoryStorage.Dispose();

			// The header is replaced only after the pixel bytes have been rewritten for the new
			// layout.
			dataHeader = newDataHeader;
			// This keeps this instance reachable while dataPtr was used through raw pointers
			// above.
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Direct pixel access via pointer
		/// </summary>
		public PixelIterator PixelIterator
		{
			get
			{
				return this.DataHeader.GetPixelIterator(this.dataPtr);
			}
		}


		/// <summary>
		/// Frees the allocated memory if the object was not disposed.
		/// </summary>
		~ImageMemoryStorage()
		{
			Dispose(false);
		}

		/// <summary>
		/// Destroys a <see cref="ImageMemoryStorage"/> and frees all allocated memory.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Set the name of the orginal file, only for debugging porpuse
		/// </summary>
		public string ImageName
		{
			get;
			set;
		}

		/// <summary>
		/// Destroys a <see cref="ImageMemoryStorage"/> and frees all allocated memory.
		/// </summary>
		private void Dispose(bool disposing)
		{
			// The disposed flag makes repeated calls, from Dispose or the finalizer, do nothing.
			if(!disposed)
			{
				try
				{
					if (FreeDataOnDispose)
					{
						Marshal.FreeHGlobal(dataPtr);
					}
				}
				catch(System.Runtime.InteropServices.COMException)
				{
					Trace.WriteInfo("ImageMemoryStorage::Dispose, COMException [{0}]",ImageName);
				}
				catch(System.BadImageFormatException)
				{
					Trace.WriteInfo("ImageMemoryStorage::Dispose, BadImageFormatException [{0}]",ImageName);
				}
				// The pointer is cleared even when the memory was not freed, so DataPtr reads Zero
				// after disposal either way.
				dataPtr = IntPtr.Zero;
				GC.RemoveMemoryPressure(dataHeader.DataLength);
				disposed = true;
			}
		}
		#region ICloneable Members

		object ICloneable.Clone()
		{
			return Clone();
		}
		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// A new object that is a copy of this instance.
		/// </returns>
		public ImageMemoryStorage Clone()
		{
			// The clone gets its own buffer, copied byte for byte, with reference count 0 and
			// ownership of its memory.
			ImageMemoryStorage copy = new ImageMemoryStorage(dataHeader);
			Api.CopyMemory(copy.DataPtr, DataPtr, dataHeader.DataLength);
			return copy;
		}
		#endregion

		#region Protected declarations
		/// <summary>
		/// the pointer to the allocated memory
		/// </summary>
		protected IntPtr dataPtr;

		/// <summary>
		/// the data header
		/// </summary>
		private ImageMemoryStorageHeader dataHeader;

		/// <summary>
		/// Flag for the disposing
		/// </summary>
		private bool disposed;

		/// <summary>
		/// The reference counter.
		/// </summary>
		protected int referenceCounter;

		#endregion
	}
}
