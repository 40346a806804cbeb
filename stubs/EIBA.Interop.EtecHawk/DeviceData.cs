// Stand-in for the host's device data, part of the stand-in for the host's interop assembly: the
// host keeps a device's configuration in its project; here it is read from a device file of this
// stand-in's own (plain XML, see the README) and answered through IDeviceData and
// IDeviceDescriptor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace EIBA.Interop.EtecHawk
{
	public class DeviceData : IDeviceData, IDeviceDescriptor
	{
		/// <summary>
		/// One segment of the device's image; the mask is null when the file gives none.
		/// </summary>
		internal class Segment
		{
			public RESOURCE_LOCATION Location;
			public byte[] Data;
			public byte[] Mask;
		}

		private readonly XElement _device;

		private DeviceData(XElement device)
		{
			_device = device;
			Segments = device.Elements("Segment")
				.Select(segment => new Segment
				{
					Location = ParseLocation(segment),
					Data = ParseBytes((string)segment.Attribute("Data")),
					Mask = ParseBytes((string)segment.Attribute("Mask"))
				})
				.ToList();
			Parameters = device.Elements("Parameter")
				.Select(parameter => new PARAMETER
				{
					loc = ParseLocation(parameter),
					uBitOffset = (uint)parameter.Attribute("BitOffset"),
					cBits = (uint)parameter.Attribute("Bits")
				})
				.ToList();
			Procedure = ParseBytes((string)device.Element("Procedure"));
		}

		public static DeviceData Load(string fileName)
		{
			return new DeviceData(XDocument.Load(fileName).Root);
		}

		public static DeviceData Parse(string xml)
		{
			return new DeviceData(XDocument.Parse(xml).Root);
		}

		/// <summary>
		/// Written area.line.device, e.g. 1.1.5 gives 0x1105.
		/// </summary>
		public ushort IndividualAddress
		{
			get
			{
				int[] parts = ((string)_device.Attribute("IndividualAddress")).Split('.').Select(int.Parse).ToArray();
				return (ushort)((parts[0] << 12) | (parts[1] << 8) | parts[2]);
			}
		}

		public ushort ManufacturerId { get { return Hex("ManufacturerId"); } }
		public ushort ApplicationNumber { get { return Hex("ApplicationNumber"); } }
		public byte ApplicationVersion { get { return (byte)Hex("ApplicationVersion"); } }
		public uint GroupObjectCount { get { return (uint)_device.Attribute("GroupObjects"); } }
		public uint GroupObjectTableAddress { get { return Hex("GroupObjectTableAddress"); } }

		internal List<Segment> Segments { get; private set; }
		internal List<PARAMETER> Parameters { get; private set; }

		/// <summary>
		/// The load procedure's bytes, null when the file has none.
		/// </summary>
		public byte[] Procedure { get; private set; }

		public void GetMaskVersion(out ushort pwMaskVersion)
		{
			pwMaskVersion = Hex("MaskVersion");
		}

		private ushort Hex(string attribute)
		{
			return ushort.Parse((string)_device.Attribute(attribute), NumberStyles.HexNumber);
		}

		/// <summary>
		/// AddressSpace by name, ObjectIdx and PropertyId in decimal (0 when absent), Start in hex.
		/// </summary>
		private static RESOURCE_LOCATION ParseLocation(XElement element)
		{
			return new RESOURCE_LOCATION
			{
				addrSpace = (ADDRESS_SPACE)Enum.Parse(typeof(ADDRESS_SPACE), (string)element.Attribute("AddressSpace")),
				wObjectIdx = (ushort)((int?)element.Attribute("ObjectIdx") ?? 0),
				wPropertyId = (ushort)((int?)element.Attribute("PropertyId") ?? 0),
				dwStartAddr = uint.Parse((string)element.Attribute("Start") ?? "0", NumberStyles.HexNumber)
			};
		}

		/// <summary>
		/// Hex bytes separated by white space; null for no text.
		/// </summary>
		private static byte[] ParseBytes(string text)
		{
			if (text == null)
			{
				return null;
			}
			return text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
				.Select(value => byte.Parse(value, NumberStyles.HexNumber))
				.ToArray();
		}
	}
}
