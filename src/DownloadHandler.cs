using System;
using System.Diagnostics;
using System.IO;

namespace Braroren.OptimizeDownload.Plugin
{
	/// <summary>
	/// Makes a download smaller: of the host's standard image, only the segments that differ from
	/// the application's default value file are downloaded.
	/// </summary>
	internal class DownloadHandler
	{
		private readonly IDownloadContext _context;

		public DownloadHandler(
			IDownloadContext context
			)
		{
			this._context = context;
		}

		/// <summary>
		/// One pass does the whole download. The image handed in is the host's and is not needed.
		/// A result without procedure hands the download over to the host's standard download.
		/// </summary>
		public DownloadHandlerResult Pass(
			HawkImage image
			)
		{
			HawkImageAndProcedure ets = _context.CreateEtsImage();
			if (ets.Procedure == null)
			{
				return new DownloadHandlerResult(null, null, 0, false);
			}

			ushort manufacturerCode;
			ushort applicationNumber;
			byte applicationVersion;
			_context.GetApplicationId(out manufacturerCode, out applicationNumber, out applicationVersion);

			// The CRCs tie the default value file to the parameters and the group object table.
			ushort parameterCrc = _context.IncludesParameters
				? Crc(ets.Image, _context.GetAllParameters())
				: (ushort)0;
			ushort objectTableCrc = _context.IncludesGroupCommunication
				? Crc(ets.Image, new HawkImageRange[] { _context.GetObjectTableLocation() })
				: (ushort)0;

			DefaultValueData defaults = DefaultValueData.FromFile(applicationNumber, applicationVersion, parameterCrc, objectTableCrc);
			if (defaults == null)
			{
				Trace.WriteLine(string.Format(
					"I#No default value file for application {0:X4} version {1:X2}, parameter CRC {2:X4}, object table CRC {3:X4}",
					applicationNumber, applicationVersion, parameterCrc, objectTableCrc));
				return new DownloadHandlerResult(null, null, 0, false);
			}

			HawkImage result = new HawkImage();
			StringWriter diag = new StringWriter();
			foreach (HawkImageSegment segment in ets.Image)
			{
				if (!defaults.Compare(segment.Location, segment.Data, segment.Mask, diag))
				{
					result.Add(segment);
				}
			}

			if (diag.GetStringBuilder().Length > 0)
			{
				Trace.WriteLine("1#" + diag.ToString().TrimEnd());
			}

			ushort individualAddress = _context.GetIndividualAddress();
			Trace.WriteLine(string.Format(
				"I#Device {0}.{1}.{2}: downloading {3} of {4} segments, the others hold the default values",
				Util.HiByte(individualAddress) >> 4, Util.HiByte(individualAddress) & 0x0F, Util.LoByte(individualAddress),
				result.Count, ets.Image.Count));

			return new DownloadHandlerResult(result, ets.Procedure, 100, true);
		}

		/// <summary>
		/// CRC-16 (polynomial 0x1021, start 0xFFFF) over the image's bytes inside the ranges, in
		/// their order. A range with no segment adds nothing; one that runs past its segment's end
		/// is cut there.
		/// </summary>
		private static ushort Crc(
			HawkImage image,
			HawkImageRange[] ranges
			)
		{
			ushort crc = 0xFFFF;
			foreach (HawkImageRange range in ranges)
			{
				int index = image.FindSegmentIndex(range.Location);
				if (index < 0)
				{
					continue;
				}

				HawkImageSegment segment = image[index];
				uint offset = range.Location.StartAddress - segment.Location.StartAddress;
				uint end = Math.Min(offset + range.Size, segment.Size);
				for (uint i = offset; i < end; ++i)
				{
					crc ^= (ushort)(segment.Data[i] << 8);
					for (int bit = 0; bit < 8; ++bit)
					{
						crc = ((crc & 0x8000) != 0)
							? (ushort)((crc << 1) ^ 0x1021)
							: (ushort)(crc << 1);
					}
				}
			}
			return crc;
		}
	}
}
