/*
 * Opens a read-only diagnostic connection to the device at one individual address and reads
 * property descriptors over it. The constructor configures access and connects,
 * ReadPropertyDescriptor queries the connected device, and Dispose disconnects; after Dispose the
 * field is null, so ReadPropertyDescriptor must not be called.
 */
using EIBA.Interop.EtecHawk;

namespace Braroren.OptimizeDownload.Plugin.EtsInterface
{
    internal class DeviceAccessForDiagMode
        : System.IDisposable
    {
        private IDeviceManagement _deviceManagement;

        public DeviceAccessForDiagMode(
            ushort individualAddress
            )
        {
            // The access settings are applied through the init interface before Connect is called.
            var dm = new DeviceManagement() as IDeviceManagement;
            ((IDeviceManagementInit)dm).SetAccess(
                new DEVICE_ACCESS()
                {
                    eAccess = DEVICE_ACCESS_TYPE.DAT_DIAG_RO,
                    wIndividualAddr = individualAddress,
                    dwAccessKey = uint.MaxValue
                },
				0);
            dm.Connect();

            _deviceManagement = dm;
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_deviceManagement != null)
            {
                _deviceManagement.Disconnect();
                // Clearing the field makes a repeated Dispose call do nothing.
                _deviceManagement = null;
            }
        }

        #endregion

        internal void ReadPropertyDescriptor(
            byte objectIndex,
            byte propertyId,
            out byte propertyType,
            out ushort maxElements
            )
        {
            byte isWritable;
            int error;

            // Only the type and maximum element count reach the caller; the writable flag and
            // error code stay local.
            _deviceManagement.ReadPropDescrByID(
                objectIndex,
                propertyId,
                out propertyType,
                out maxElements,
                out isWritable,
                out error
                );
        }
    }
}
