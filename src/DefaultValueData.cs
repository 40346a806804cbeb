/*
 * Stores the expected contents of memory segments for one application in an XML file and checks
 * data read from a device against it. The file name is built from the application number, the
 * version and two CRCs. FromFile parses a file's Segment elements into a HawkImage, or returns
 * null when no such file exists. CreateNew starts an empty set that Add fills and Save writes
 * under the same name. Compare looks up a location among the loaded segments, reports the first
 * length, data or mask difference to a TextWriter, and returns whether they match. Every file path
 * is resolved against the static BaseDirectory, so any override must be set before the first load
 * or save.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Braroren.OptimizeDownload.Plugin
{
    internal class DefaultValueData
    {
        private readonly ushort _applicationNumber;
        private readonly byte _applicationVersion;
        private readonly ushort _parameterCrc;
        private readonly ushort _objTabCrc;
        private bool _includesParameterSegments;
        private bool _includesObjTabSegment;
        private readonly HawkImage _segments;
        /// <summary>
        /// Static, so one directory is shared by every instance and every file lookup.
        /// </summary>
        private static string _baseDirectory;

        internal static string BaseDirectory
        {
            get
            {
                // Filled lazily with the folder of the executing assembly. Assigning null makes
                // the next read fall back to that folder again.
                if (_baseDirectory == null)
                {
                    _baseDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }

                return _baseDirectory;
            }
            set
            {
                _baseDirectory = value;
            }
        }

        /// <summary>
        /// A missing file gives null rather than an exception. Malformed XML, or attribute values
        /// that cannot be parsed, still throw from XmlDocument.Load, Enum.Parse or Convert.
        /// </summary>
        public static DefaultValueData FromFile(ushort applicationNumber, byte applicationVersion, ushort parameterCrc, ushort objTabCrc)
        {
            string fileName = GetFileName(applicationNumber, applicationVersion, parameterCrc, objTabCrc);

            if (!File.Exists(fileName))
            {
                return null;
            }

            DefaultValueData result = new DefaultValueData(applicationNumber, applicationVersion, parameterCrc, objTabCrc);

            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            result.Load(doc);

            return result;
        }

        public static DefaultValueData CreateNew(ushort applicationNumber, byte applicationVersion, ushort parameterCrc, ushort objTabCrc)
        {
            return new DefaultValueData(applicationNumber, applicationVersion, parameterCrc, objTabCrc);
        }

        public void Save()
        {
            XmlDocument doc = new XmlDocument();
            Save(doc);

            string fileName = GetFileName(_applicationNumber, _applicationVersion, _parameterCrc, _objTabCrc);
            doc.Save(fileName);
        }

        public bool IncludesParameterSegment
        {
            get { return _includesParameterSegments; }
            set { _includesParameterSegments = value; }
        }

        public bool IncludesObjectTableSegment
        {
            get { return _includesObjTabSegment; }
            set { _includesObjTabSegment = value; }
        }

        public ushort ApplicationNumber
        {
            get { return _applicationNumber; }
        }

        public byte ApplicationVersion
        {
            get { return _applicationVersion; }
        }

        public ushort ParameterCrc
        {
            get { return _parameterCrc; }
        }

        public ushort ObjectTableCrc
        {
            get { return _objTabCrc; }
        }

        public HawkImage Segments
        {
            get { return _segments; }
        }

        /// <summary>
        /// A null mask is allowed; Compare treats it as 0xFF on every byte.
        /// </summary>
        public void Add(ResourceLocation loc, byte[] data, byte[] mask)
        {
            _segments.Add(new HawkImageSegment(loc, data, mask));
        }

        private static string GetFileName(ushort applicationNumber, byte applicationVersion, ushort parameterCrc, ushort objTabCrc)
        {
            // Fields are upper-case hex with zero padding, and the two CRCs run together. For
            // example, application 0x12, version 3 and CRCs 0xABCD and 0x0001 give
            // "Data_0012v03_ABCD0001.xml". Load never reads these values back from the XML, so
            // only the file name ties a file to its key.
            string fileName = string.Format("Data_{0:X4}v{1:X2}_{2:X4}{3:X4}.xml", applicationNumber, applicationVersion, parameterCrc, objTabCrc);

            return Path.Combine(BaseDirectory, fileName);
        }

        private DefaultValueData(ushort applicationNumber, byte applicationVersion, ushort parameterCrc, ushort objTabCrc)
        {
            _applicationNumber = applicationNumber;
            _applicationVersion = applicationVersion;
            _parameterCrc = parameterCrc;
            _objTabCrc = objTabCrc;

            _segments = new HawkImage();
        }

        /// <summary>
        /// A document without a root element leaves both flags false and no segments.
        /// </summary>
        private void Load(XmlDocument doc)
        {
            XmlElement root = doc.DocumentElement;

            if (root == null)
            {
                return;
            }

            // Only these exact strings count as true. "TRUE", "yes" or a missing attribute, for
            // which GetAttribute returns an empty string, all give false.
            List<string> truthValues = new List<string>(new string[] { "1", "true", "True" });

            _includesParameterSegments = truthValues.Contains(root.GetAttribute("IncludesParameters"));
            _includesObjTabSegment = truthValues.Contains(root.GetAttribute("IncludesObjectTable"));

            foreach (XmlElement segmentElem in root.SelectNodes("Segment"))
            {
                // Enum.Parse is case-sensitive here and throws on an empty or unknown name.
                AddressSpace space = (AddressSpace)Enum.Parse(typeof(AddressSpace), segmentElem.GetAttribute("AddressSpace"));
                string offsetAsString = segmentElem.GetAttribute("Offset");
                // The offset is hex, and a missing attribute means 0, because Save leaves out zero
                // offsets.
                uint offset = string.IsNullOrEmpty(offsetAsString) ? 0 : Convert.ToUInt32(offsetAsString, 16);

                ResourceLocation loc;
                if (space == AddressSpace.SystemProperty ||
                    space == AddressSpace.AppProperty ||
                    space == AddressSpace.RelativeMemory)
                {
                    // Read as decimal, matching Save's invariant-culture output. A missing
                    // attribute gives an empty string, which Convert.ToUInt16 rejects with a
                    // FormatException.
                    ushort objectIdx = Convert.ToUInt16(segmentElem.GetAttribute("ObjectIdx"));
                    ushort propID = Convert.ToUInt16(segmentElem.GetAttribute("PropertyId"));

                    loc = new ResourceLocation(space, objectIdx, propID, offset);
                }
                else
                {
                    loc = new ResourceLocation(space, offset);
                }

                byte[] data = null;
                byte[] mask = null;

                XmlElement dataElem = segmentElem.SelectSingleNode("Data") as XmlElement;
                if ((dataElem != null) && !string.IsNullOrEmpty(dataElem.InnerText))
                {
                    // Bytes are hex pairs separated by spaces, so "0A FF 10" becomes {0x0A, 0xFF,
                    // 0x10}. Repeated spaces are skipped.
                    string[] values = dataElem.InnerText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    data = new byte[values.Length];
                    for (int i = 0; i < values.Length; i++)
                    {
                        data[i] = Convert.ToByte(values[i], 16);
                    }
                }

                XmlElement maskElem = segmentElem.SelectSingleNode("Mask") as XmlElement;
                if ((maskElem != null) && !string.IsNullOrEmpty(maskElem.InnerText))
                {
                    string[] values = maskElem.InnerText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // The mask length is not checked against the data length.
                    mask = new byte[values.Length];
                    for (int i = 0; i < values.Length; i++)
                    {
                        mask[i] = Convert.ToByte(values[i], 16);
                    }
                }

                // A segment without Data text is dropped, and any Mask on it is ignored along with
                // it.
                if (data != null)
                {
                    _segments.Add(new HawkImageSegment(loc, data, mask));
                }
            }
        }

        private void Save(XmlDocument doc)
        {
            XmlElement root = doc.CreateElement("DefaultData");
            root.SetAttribute("ApplicationNumber", ApplicationNumber.ToString("X4"));
            root.SetAttribute("ApplicationVersion", ApplicationVersion.ToString("X2"));
            root.SetAttribute("ParameterCRC", ParameterCrc.ToString("X4"));
            root.SetAttribute("ObjectTableCRC", ObjectTableCrc.ToString("X4"));
            root.SetAttribute("IncludesParameters", _includesParameterSegments ? "true" : "false");
            root.SetAttribute("IncludesObjectTable", _includesObjTabSegment ? "true" : "false");
            doc.AppendChild(root);

            for (int i = 0; i < _segments.Count; i++)
            {
                HawkImageSegment segment = _segments[i];

                // Empty segments are skipped, just as Load would discard them.
                if (segment.Size == 0 || segment.Data == null)
                {
                    continue;
                }

                XmlElement segmentElem = doc.CreateElement("Segment");
                segmentElem.SetAttribute("AddressSpace", segment.Location.AddressSpace.ToString());

                // Only these three address spaces carry an object index and property id, matching
                // the branch in Load.
                if (segment.Location.AddressSpace == AddressSpace.SystemProperty ||
                    segment.Location.AddressSpace == AddressSpace.AppProperty ||
                    segment.Location.AddressSpace == AddressSpace.RelativeMemory)
                {
                    segmentElem.SetAttribute("ObjectIdx", segment.Location.InterfaceObjectRef.ToString(CultureInfo.InvariantCulture));
                    segmentElem.SetAttribute("PropertyId", segment.Location.PropertyID.ToString(CultureInfo.InvariantCulture));
                }

                // A zero offset is left out and Load restores it as 0. X4 sets only a minimum
                // width, so larger offsets print more digits, and Load parses them as hex either
                // way.
                if (segment.Location.StartAddress != 0)
                {
                    segmentElem.SetAttribute("Offset", segment.Location.StartAddress.ToString("X4"));
                }

                byte[] mask = segment.Mask;

                if (mask != null)
                {
                    // An all-0xFF mask is dropped. Compare treats a missing mask as 0xFF on every
                    // byte, so the saved file is smaller and still compares the same.
                    bool allFF = true;

                    for (int k = 0; k < mask.Length; k++)
                    {
                        if (mask[k] != 0xFF)
                        {
                            allFF = false;
                            break;
                        }
                    }

                    if (allFF)
                    {
                        mask = null;
                    }
                }

                XmlElement dataElem = doc.CreateElement("Data");
                // BitConverter.ToString gives "0A-FF-10". Replacing the dashes yields the
                // space-separated form that Load splits.
                dataElem.AppendChild(doc.CreateTextNode(BitConverter.ToString(segment.Data).Replace('-', ' ')));
                segmentElem.AppendChild(dataElem);

                if (mask != null)
                {
                    XmlElement maskElem = doc.CreateElement("Mask");
                    maskElem.AppendChild(doc.CreateTextNode(BitConverter.ToString(mask).Replace('-', ' ')));
                    segmentElem.AppendChild(maskElem);
                }

                root.AppendChild(segmentElem);
            }
        }
        /// <summary>
        /// Returns true only when a segment is found, its length equals data.Length, and both the
        /// masked data and the masks agree. Each failure path writes one diagnostic line, or four
        /// for a data mismatch, before returning false.
        /// </summary>
        internal bool Compare(ResourceLocation loc, byte[] data, byte[] mask, TextWriter diagOutput)
        {
            int index = Segments.FindSegmentIndex(loc);

            if (index < 0)
            {
                diagOutput.WriteLine("*** Segment {0}: not in default data file", loc);
                return false;
            }

            HawkImageSegment defaultSeg = Segments[index];

            // The length check comes first so that data[i] and defaultSeg.Data[i] are in range
            // inside the loop. The masks get no such check.
            if (defaultSeg.Size != data.Length)
            {
                diagOutput.WriteLine("*** Segment {0}: length mismatch - Read: {1}, File: {2} bytes", loc, data.Length, defaultSeg.Size);
                return false;
            }

            int firstDataDifferenceOffset = -1;
            int firstMaskDifferenceOffset = -1;

            // Three characters per byte line up with the "XX " columns of the hex dumps printed
            // below. For a 3-byte segment whose byte 1 differs, positions 3 and 4 become "##".
            StringBuilder diff = new StringBuilder(new string(' ', 3 * (int)defaultSeg.Size));

            for (int i = 0; i < defaultSeg.Size; i++)
            {
                int maskRead = (mask != null) ? mask[i] : 0xff;
                int maskDefault = (defaultSeg.Mask != null) ? defaultSeg.Mask[i] : 0xff;
                // A mask difference is only recorded here. The loop continues so that data
                // differences are still found.
                if (maskRead != maskDefault)
                {
                    if (firstMaskDifferenceOffset < 0)
                    {
                        firstMaskDifferenceOffset = i;
                    }
                }

                // Only bits set in both masks are compared. For example, a read mask of 0xF0 with
                // no default mask gives 0xF0, so data 0x3A against 0x35 reduces to 0x30 against
                // 0x30 and counts as equal.
                int maskCombined = ((mask != null) ? mask[i] : 0xff) & ((defaultSeg.Mask != null) ? defaultSeg.Mask[i] : 0xff);

                if ((data[i] & maskCombined) != (defaultSeg.Data[i] & maskCombined))
                {
                    if (firstDataDifferenceOffset < 0)
                    {
                        firstDataDifferenceOffset = i;
                    }

                    diff[3 * i] = '#';
                    diff[3 * i + 1] = '#';
                }
            }

            // A data mismatch is reported ahead of a mask mismatch, even when the mask difference
            // comes at an earlier offset.
            if (firstDataDifferenceOffset >= 0)
            {
                diagOutput.WriteLine("*** Segment {0}: data mismatch at offset {1}", loc, firstDataDifferenceOffset);
                diagOutput.WriteLine("    Read: " + BitConverter.ToString(data).Replace('-', ' '));
                diagOutput.WriteLine("          " + diff);
                diagOutput.WriteLine("    File: " + BitConverter.ToString(defaultSeg.Data).Replace('-', ' '));
                return false;
            }

            // Reached only when all masked data matched but the masks themselves differ, for
            // example a 0x0F read mask against a missing default mask.
            if (firstMaskDifferenceOffset >= 0)
            {
                diagOutput.WriteLine("*** Segment {0}: mask mismatch at offset {1}", loc, firstMaskDifferenceOffset);
                return false;
            }

            return true;
        }
    }
}
