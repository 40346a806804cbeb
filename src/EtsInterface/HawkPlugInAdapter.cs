/*
 * Implements a COM entry point that is called pass by pass to build a download image and load
 * procedure for a device. MultiPassCreateImage creates a DownloadContext from the first call's
 * arguments and a DownloadHandler over it, then on each pass converts the incoming segments to a
 * HawkImage, lets the handler produce the next image and procedure, and converts them back.
 * DownloadContext answers device questions through a data bridge fetched on first use and builds
 * the standard image with its parameter bytes masked. A trace listener is attached for each pass
 * so trace lines reach the log.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using EtecHawk = EIBA.Interop.EtecHawk;

namespace Braroren.OptimizeDownload.Plugin.EtsInterface
{
	[ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [GuidAttribute(Guids.HawkPlugInGuid)]
    public class HawkPlugInAdapter
		: IDeviceMultiPassCreateImageCorrected
	{
		const int S_OK = 0;
		/// <summary>
		/// Returned when the handler yields no procedure for this pass.
		/// </summary>
		const int S_FALSE = 1;
        const uint PROC_PARAMETERS = 1;
        const uint PROC_GROUP_COMMUNICATION = 2;

        const uint GDP_ONLY_VISIBLE_PATCHALWAYS = 0x00000000;
        const uint GDP_ALL_PARAMETERS = 0x00000004;

		/// <summary>
		/// Both fields persist across calls, so the context built from the first call's device data
		/// serves all later passes.
		/// </summary>
		private IDownloadContext _downloadContext;
		private DownloadHandler _downloadHandler;

		public HawkPlugInAdapter()
		{
		}

		/// <summary>
		/// Lets a caller supply its own context; MultiPassCreateImage then does not build a
		/// DownloadContext.
		/// </summary>
		internal HawkPlugInAdapter(IDownloadContext downloadContext)
		{
			_downloadContext = downloadContext;
		}

		#region IDeviceMultiPassCreateImageCorrected Members

		public int MultiPassCreateImage(
			EtecHawk.IDeviceData pDeviceData,
			EtecHawk.IDeviceDescriptor pTarget,
			EtecHawk.DEVICE_ACCESS_TYPE eDeviceAccess,
			EtecHawk.IHawkUICallback pCallback,
			uint dwOptions,
			[In] ref EtecHawk.IMAGE_SEGMENTS pImageIn,
			out EtecHawk.IMAGE_SEGMENTS pImageOut,
			out System.Runtime.InteropServices.UCOMIStream ppProcedureStream,
			out short nPercent
			)
		{
			// Outputs are set first so every return path, including S_FALSE and errors, hands back
			// an empty image, no stream and -1 percent.
			ppProcedureStream = null;
			pImageOut.cSegments = 0;
			pImageOut.pSegments = IntPtr.Zero;
			nPercent = -1;

			if (_downloadHandler == null)
			{
				if (_downloadContext == null)
				{
					_downloadContext = new DownloadContext(
						pDeviceData,
						pTarget,
						dwOptions,
						eDeviceAccess);
				}
				_downloadHandler = new DownloadHandler(_downloadContext);
			}

			EtsLogTraceListener logger = new EtsLogTraceListener();
			// Added per call and removed in finally, so trace output during this pass is logged
			// and the listener's COM object is released afterwards.
			Trace.Listeners.Add(logger);

			try
			{
				// convert an EtecHawkImage to Image
				ImageSegments srcImage = new ImageSegments(pImageIn, false);
				HawkImage hawkSrcImage = srcImage.ToHawkImage();

				// perform processing steps
				DownloadHandlerResult procResult
					= _downloadHandler.Pass(hawkSrcImage);

				// The outputs keep their empty values on this path.
				if (procResult.Procedure == null)
				{
					// hand over to next app
					return S_FALSE;
				}

				// convert an Image to EtecHawkImage
				ImageSegments outImage = new ImageSegments(procResult.Image);
				pImageOut = outImage.Detach();

				// load procedure as an unmanaged stream
				ppProcedureStream
					= procResult.Procedure.ToStream(_downloadContext.IsSystemB ? (byte)6 : (byte)5);

				nPercent = procResult.PercentAfterThis;

				// HAWK_S_EXECUTE_FINAL is returned when the handler reports this pass as the last
				// one.
				return procResult.FinishedAfterThis ? Etec.HAWK_S_EXECUTE_FINAL : S_OK;
			}
			catch (Exception exc)
			{
				// The "E#" prefix makes the listener record these lines at error severity before
				// the exception becomes an HRESULT for the COM caller.
				Trace.WriteLine(string.Format("E#MultiPassCreateImage error: {0}", exc.Message));
				Trace.WriteLine(string.Format("E#{0}", exc.StackTrace));
				return Marshal.GetHRForException(exc);
			}
			finally
			{
				Trace.Listeners.Remove(logger);
				logger.Dispose();
			}
		}

		/// <summary>
		/// Holds the first call's device data, target, option bits and access type, and answers
		/// IDownloadContext queries from them.
		/// </summary>
		private class DownloadContext
			: IDownloadContext
		{
			private readonly EtecHawk.IDeviceData _deviceData;
			private readonly EtecHawk.IDeviceDescriptor _target;
			private readonly uint _options;
			private readonly EtecHawk.DEVICE_ACCESS_TYPE _access;

			private IDataBridge2 _dataBridge;

			public DownloadContext(
				EtecHawk.IDeviceData deviceData,
				EtecHawk.IDeviceDescriptor target,
				uint options,
				EtecHawk.DEVICE_ACCESS_TYPE access
				)
			{
				_deviceData = deviceData;
				_target = target;
				_options = options;
				_access = access;
			}

			public bool IncludesParameters
			{
				// Bit 1 selects parameters and bit 2 group communication; options 3 sets both.
				get { return (_options & PROC_PARAMETERS) != 0; }
			}
			public bool IncludesGroupCommunication
			{
                get { return (_options & PROC_GROUP_COMMUNICATION) != 0; }
			}

			/// <summary>
			/// Runs the standard image creation with the stored arguments, converts the result to a
			/// HawkImage, adjusts masks over parameter segments, and parses any load procedure
			/// stream with the format byte chosen from the mask version.
			/// </summary>
			public HawkImageAndProcedure CreateEtsImage()
			{
				IDeviceCreateImageCorrected dci
					= (IDeviceCreateImageCorrected)(object)new EtecHawk.StdDeviceCreateImageClass();

				EtecHawk.IMAGE_SEGMENTS imageData;
				System.Runtime.InteropServices.UCOMIStream loadProcedureStream;
				dci.CreateImage(
					_deviceData, _target, _access, null, _options,
					out imageData, out loadProcedureStream);

				ImageSegments openSrcImage
					= new ImageSegments(imageData, true);

				HawkImage hawkSrcImage
					= openSrcImage.ToHawkImage();

				ushort deviceMask;
				_target.GetMaskVersion(out deviceMask);

				ModifyParameterSegments(hawkSrcImage);

				LoadProcedure procedure = null;
				if (loadProcedureStream != null)
				{
					System.Runtime.InteropServices.STATSTG stats;
					// The stream's reported size sizes the buffer, and the whole stream is read in
					// one call.
					loadProcedureStream.Stat(out stats, 0);

					byte[] procedureBuffer = new byte[stats.cbSize];
					loadProcedureStream.Read(procedureBuffer, (int)stats.cbSize, IntPtr.Zero);

					procedure = LoadProcedure.FromByteArray(procedureBuffer,
						((deviceMask & 0xFFF) == 0x7B0) ? (byte)6 : (byte)5);
				}

				return new HawkImageAndProcedure(hawkSrcImage, procedure);
			}

			/// <summary>
			/// Works in two passes: each AppProperty segment starting inside a parameter range gets
			/// an all-zero mask, then every parameter lying in a masked segment has its own bits
			/// set again, so in cleared segments only parameter bits stay significant.
			/// </summary>
			private void ModifyParameterSegments(
				HawkImage image
				)
			{
				EnsureDataBridge();

                HawkImageRange[] parameters = GetAllParameters();

				foreach (HawkImageSegment segment in image)
				{
	                bool isParameter = false;
	                if (segment.Location.AddressSpace == AddressSpace.AppProperty)
	                {
						foreach (HawkImageRange param in parameters)
						{
							// Only the segment's start location is tested, so a segment counts as
							// a parameter segment when its start lies inside some parameter's byte
							// range.
							if (param.Contains(segment.Location))
							{
								isParameter = true;
								break;
							}
						}

						if (isParameter)
	                    {
	                        if (segment.Mask == null)
	                        {
	                            // A null mask means every bit is significant, so one is created
	                            // before being cleared.
	                            segment.Mask = new byte[segment.Size];
	                        }
	                        for (int i = 0; i < segment.Size; ++i)
	                        {
	                            segment.Mask[i] = 0x00;
	                        }
	                    }
	                }
                }

                {
	                EtecHawk.PARAMETERS soParameterList;      
					_dataBridge.GetDeviceParameters(_deviceData, null, 
	                    PROC_PARAMETERS, _target, 
	                    GDP_ALL_PARAMETERS, 
	                    out soParameterList);
	                
					ParametersHelper ph
	                    = new ParametersHelper(soParameterList);
	
	                for (int i = 0; i < ph.Count; ++i)
	                {
	                    EtecHawk.PARAMETER parameter = ph[i];
	
	                    ResourceLocation loc = new ResourceLocation(
	                        parameter.loc.addrSpace,
	                        parameter.loc.wObjectIdx,
	                        parameter.loc.wPropertyId,
	                        parameter.loc.dwStartAddr
	                        );
	
	                    int seg = image.FindSegmentIndex(loc);
	                    // A segment without a mask has every bit significant already.
	                    if (seg >= 0 && image[seg].Mask != null)
	                    {
	                        HawkImageSegment segment = image[seg];
	
	                        if (parameter.cBits < 8)
	                        {
	                            // Index is the parameter start address less the segment's start,
	                            // plus the whole bytes of the bit offset. For 3 bits at bit offset 2
	                            // (or 10, one byte on): 0xFF<<5 gives 0xE0, shifted right 2 gives 0x38.
	                            segment.Mask[parameter.loc.dwStartAddr - segment.Location.StartAddress + parameter.uBitOffset / 8]
	                                |= (byte)((byte)(0xff << (8 - (int)parameter.cBits))
	                                  >> (int)(parameter.uBitOffset % 8));
	                        }
	                        else
	                        {
								// Eight or more bits mark whole bytes from the bit offset rounded
								// up to a byte: 16 bits at bit offset 0 mark bytes 0 and 1 past
								// the parameter start, at bit offset 3 bytes 1 and 2.
								uint firstByte=(parameter.uBitOffset + 7) / 8;
								for (uint start = firstByte; start < firstByte + parameter.cBits / 8 ; start++)
								{
									segment.Mask[parameter.loc.dwStartAddr - segment.Location.StartAddress + start] = 0xFF;
								}
	                        }
	                    }
					}
				}
			}

			/// <summary>
			/// Each range spans the bytes touched by bit offset plus bit count: offset 3 with 10
			/// bits gives (3 + 10 + 7) / 8 = 2 bytes.
			/// </summary>
			public HawkImageRange[] GetAllParameters()
			{
				EnsureDataBridge();

	            EtecHawk.PARAMETERS soParameterList;      
	            _dataBridge.GetDeviceParameters(_deviceData, null, 
	                PROC_PARAMETERS, _target, 
	                GDP_ALL_PARAMETERS, 
	                out soParameterList);
	
	            ParametersHelper ph = new ParametersHelper(soParameterList);
	
                HawkImageRange[] parameters = new HawkImageRange[ph.Count];
	
	            for (int i = 0; i < ph.Count; ++i)
	            {
	                EtecHawk.PARAMETER parameter = ph[i];
	
	                ResourceLocation loc = new ResourceLocation(
	                    parameter.loc.addrSpace,
	                    parameter.loc.wObjectIdx,
	                    parameter.loc.wPropertyId,
	                    parameter.loc.dwStartAddr
	                    );
	
                    parameters[i] = new HawkImageRange(
						loc,
						(uint)((parameter.uBitOffset + parameter.cBits + 7) / 8)
						);
	            }

				return parameters;
			}

			/// <summary>
			/// System B devices get relative memory of object 3, property 7 from address 0, sized 2
			/// + 2 per object (10 objects: 22 bytes); others get standard memory at the table
			/// address, sized 3 + 4 per object (10 objects: 43 bytes).
			/// </summary>
			public HawkImageRange GetObjectTableLocation()
			{
				EnsureDataBridge();

				EtecHawk.GROUP_COMMUNICATION_PART partInfo;
	            _dataBridge.GetDeviceGroupCommunicationPartEx(
	                _deviceData, null,
	                PROC_GROUP_COMMUNICATION,
	                _target,
	                out partInfo);
                
				if (IsSystemB)
				{
					return new HawkImageRange(
						new ResourceLocation(AddressSpace.RelativeMemory, 3, 7, 0),
						2u + 2u * partInfo.cObjects
						);
				}

                EtecHawk.GROUP_COMMUNICATION_PART_PROPERTIES partProps;
                _dataBridge.GetDeviceGroupCommunicationPartProperties(
                    _deviceData, out partProps
                    );

				return new HawkImageRange(
					new ResourceLocation(AddressSpace.StandardMemory, partProps.dwGroupObjectTableAddress),
					3u + 4u * partInfo.cObjects
					);
			}

			public void GetApplicationId(
				out ushort manufacturerCode, out ushort applicationNumber, out byte applicationVersion
				)
			{
				EnsureDataBridge();

				EtecHawk.APPLICATION_PROGRAM_ID appInfo;
				_dataBridge.GetApplicationId(_deviceData, 0 , out appInfo);

				manufacturerCode = appInfo.wManufacturerId;
				// The application number is taken from the device type field.
				applicationNumber = appInfo.wDeviceType;
				applicationVersion = appInfo.byVersion;
			}

            public ushort GetIndividualAddress()
            {
                EnsureDataBridge();

                EtecHawk.DEVICE_NETWORK_DATA network;
                _dataBridge.GetDeviceNetworkData(_deviceData, null, 0, _target, out network);

                return network.wIndividualAddr;
            }

			public bool IsSystemB
			{
				get
				{
					ushort mask;
					_target.GetMaskVersion(out mask);
					// The target is queried on every read; 0x07B0 and 0x17B0 both match because
					// only the low 12 bits are compared.
					return (mask & 0xFFF) == 0x7B0;
				}
			}

			/// <summary>
			/// Fetched once from the configuration's data source by interface GUID and cached; each
			/// data-bridge method calls this first.
			/// </summary>
			private void EnsureDataBridge()
			{
				if (_dataBridge == null)
				{
					IHawkConfig hawkConfig
						= (IHawkConfig)(object)new EIBA.Interop.EtecHawk.HawkConfigClass();
					Guid guid = typeof(EIBA.Interop.EtecHawk.IDataBridge).GUID;
					IntPtr ptrDataBridge;
					hawkConfig.get_DataSource(ref guid, out ptrDataBridge);
					_dataBridge = (IDataBridge2)Marshal.GetObjectForIUnknown(ptrDataBridge);
					// GetObjectForIUnknown holds its own reference, so the one returned by
					// get_DataSource is released here.
					Marshal.Release(ptrDataBridge);
				}
			}
		}

		#endregion
	}
}
