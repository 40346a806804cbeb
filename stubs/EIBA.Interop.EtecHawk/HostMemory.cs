// Part of the stand-in for the host's interop assembly: the host hands images and parameter
// lists to the plug-in in CoTaskMem memory, which the plug-in frees. These helpers write such
// blocks for the stand-in's host objects and read them back for the example host.
using System;
using System.Runtime.InteropServices;

namespace EIBA.Interop.EtecHawk
{
	public static class HostMemory
	{
		/// <summary>
		/// A CoTaskMem array of the structs, IntPtr.Zero for none.
		/// </summary>
		public static IntPtr FromArray<T>(T[] items) where T : struct
		{
			if (items.Length == 0)
			{
				return IntPtr.Zero;
			}

			int size = Marshal.SizeOf(typeof(T));
			IntPtr block = Marshal.AllocCoTaskMem(size * items.Length);
			for (int i = 0; i < items.Length; ++i)
			{
				Marshal.StructureToPtr(items[i], block + i * size, false);
			}
			return block;
		}

		public static T[] ToArray<T>(IntPtr block, uint count) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));
			T[] items = new T[count];
			for (int i = 0; i < count; ++i)
			{
				items[i] = (T)Marshal.PtrToStructure(block + i * size, typeof(T));
			}
			return items;
		}

		/// <summary>
		/// A CoTaskMem copy of the bytes, IntPtr.Zero for null.
		/// </summary>
		public static IntPtr FromBytes(byte[] bytes)
		{
			if (bytes == null)
			{
				return IntPtr.Zero;
			}

			IntPtr block = Marshal.AllocCoTaskMem(Math.Max(bytes.Length, 1));
			Marshal.Copy(bytes, 0, block, bytes.Length);
			return block;
		}

		/// <summary>
		/// The bytes of a block, null for IntPtr.Zero.
		/// </summary>
		public static byte[] ToBytes(IntPtr block, uint count)
		{
			if (block == IntPtr.Zero)
			{
				return null;
			}

			byte[] bytes = new byte[count];
			Marshal.Copy(block, bytes, 0, bytes.Length);
			return bytes;
		}
	}
}
