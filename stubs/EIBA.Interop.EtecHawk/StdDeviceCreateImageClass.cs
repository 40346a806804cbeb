// Stand-in for the host's standard image builder, part of the stand-in for the host's interop
// assembly: the host builds a device's image and load procedure from its project data; here they
// are the segments and procedure bytes of the device file (DeviceData).
using System;
using System.Runtime.InteropServices;

namespace EIBA.Interop.EtecHawk
{
	public class StdDeviceCreateImageClass : ComObject, IDeviceCreateImage
	{
		/// <summary>
		/// The image comes in CoTaskMem memory that the caller frees; the stream is null when the
		/// device has no procedure.
		/// </summary>
		public void CreateImage(IDeviceData pDeviceData, IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, IHawkUICallback pCallback, uint dwOptions, out IMAGE_SEGMENTS pImage, out UCOMIStream ppProcedureStream)
		{
			DeviceData device = (DeviceData)pDeviceData;

			IMAGE_SEGMENT[] segments = device.Segments.ConvertAll(segment => new IMAGE_SEGMENT
			{
				loc = segment.Location,
				cbData = (uint)segment.Data.Length,
				pData = HostMemory.FromBytes(segment.Data),
				pMask = HostMemory.FromBytes(segment.Mask)
			}).ToArray();

			pImage = new IMAGE_SEGMENTS { cSegments = (uint)segments.Length, pSegments = HostMemory.FromArray(segments) };
			ppProcedureStream = device.Procedure == null ? null : new ProcedureStream(device.Procedure);
		}

		/// <summary>
		/// Reads the procedure once from the start, the way the plug-in reads it.
		/// </summary>
		private class ProcedureStream : UCOMIStream
		{
			private readonly byte[] _procedure;
			private int _position;

			public ProcedureStream(byte[] procedure)
			{
				_procedure = procedure;
			}

			public void Stat(out STATSTG pstatstg, int grfStatFlag)
			{
				pstatstg = new STATSTG { type = 2, cbSize = _procedure.Length };
			}

			public void Read(byte[] pv, int cb, IntPtr pcbRead)
			{
				int count = Math.Min(cb, _procedure.Length - _position);
				Array.Copy(_procedure, _position, pv, 0, count);
				_position += count;
				if (pcbRead != IntPtr.Zero)
				{
					Marshal.WriteInt32(pcbRead, count);
				}
			}

			public void Write(byte[] pv, int cb, IntPtr pcbWritten) { throw new NotSupportedException(); }
			public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { throw new NotSupportedException(); }
			public void SetSize(long libNewSize) { throw new NotSupportedException(); }
			public void CopyTo(UCOMIStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
			public void Commit(int grfCommitFlags) { throw new NotSupportedException(); }
			public void Revert() { throw new NotSupportedException(); }
			public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
			public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
			public void Clone(out UCOMIStream ppstm) { throw new NotSupportedException(); }
		}
	}
}
