using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Braroren.OptimizeDownload.Plugin
{
	/// <summary>
	/// The load procedure of a download, as the host wrote it.
	/// </summary>
	internal class LoadProcedure
	{
		private readonly byte[] _buffer;

		private LoadProcedure(
			byte[] buffer
			)
		{
			this._buffer = buffer;
		}

		/// <summary>
		/// Takes the procedure as the host wrote it; the version is its format (6 for System B,
		/// else 5). The procedure is kept in that format.
		/// </summary>
		public static LoadProcedure FromByteArray(
			byte[] buffer,
			byte version
			)
		{
			return new LoadProcedure((byte[])buffer.Clone());
		}

		/// <summary>
		/// Writes the procedure to a new stream for the host. The version is the format that the
		/// host expects, which is the one the procedure was read in.
		/// </summary>
		public UCOMIStream ToStream(
			byte version
			)
		{
			return new ProcedureStream(_buffer);
		}

		/// <summary>
		/// An in-memory stream giving the procedure's bytes back to the host.
		/// </summary>
		private class ProcedureStream : UCOMIStream
		{
			private readonly MemoryStream _stream;

			public ProcedureStream(
				byte[] buffer
				)
			{
				_stream = new MemoryStream(buffer, false);
			}

			public void Stat(out STATSTG pstatstg, int grfStatFlag)
			{
				pstatstg = new STATSTG();
				pstatstg.type = 2; // STGTY_STREAM
				pstatstg.cbSize = _stream.Length;
			}

			public void Read(byte[] pv, int cb, IntPtr pcbRead)
			{
				int count = _stream.Read(pv, 0, cb);
				if (pcbRead != IntPtr.Zero)
				{
					Marshal.WriteInt32(pcbRead, count);
				}
			}

			public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
			{
				// STREAM_SEEK_SET, _CUR and _END have the numbers of SeekOrigin's members.
				long position = _stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
				if (plibNewPosition != IntPtr.Zero)
				{
					Marshal.WriteInt64(plibNewPosition, position);
				}
			}

			public void Write(byte[] pv, int cb, IntPtr pcbWritten)
			{
				throw new NotImplementedException();
			}

			public void SetSize(long libNewSize)
			{
				throw new NotImplementedException();
			}

			public void CopyTo(UCOMIStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
			{
				throw new NotImplementedException();
			}

			public void Commit(int grfCommitFlags)
			{
				throw new NotImplementedException();
			}

			public void Revert()
			{
				throw new NotImplementedException();
			}

			public void LockRegion(long libOffset, long cb, int dwLockType)
			{
				throw new NotImplementedException();
			}

			public void UnlockRegion(long libOffset, long cb, int dwLockType)
			{
				throw new NotImplementedException();
			}

			public void Clone(out UCOMIStream ppstm)
			{
				throw new NotImplementedException();
			}
		}
	}
}
