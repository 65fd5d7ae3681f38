using System;

namespace DorviTro.Data.Imaging
{
	/// <summary>
	/// Memory block copies of the imaging classes (the kernel32 CopyMemory/ZeroMemory calls), done in
	/// managed code. As with CopyMemory, the destination comes first.
	/// </summary>
	internal static unsafe class Api
	{
		public static void CopyMemory(IntPtr destination, IntPtr source, int length)
		{
			CopyMemory((byte*)destination.ToPointer(), (byte*)source.ToPointer(), length);
		}

		public static void CopyMemory(byte* destination, byte* source, int length)
		{
			Buffer.MemoryCopy(source, destination, length, length);
		}

		public static void ZeroMemory(IntPtr destination, int length)
		{
			byte* data = (byte*)destination.ToPointer();
			for (int i = 0; i < length; i++)
			{
				data[i] = 0;
			}
		}
	}
}
