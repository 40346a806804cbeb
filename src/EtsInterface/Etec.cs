/*
 * Defines named integer result codes in HRESULT form. The HAWK_E_ values have the top severity bit
 * set, so they are negative as int and count as failures. The HAWK_S_ values are non-negative
 * success codes. Within each group the codes share their upper 16 bits and differ only in the low
 * byte, which counts up from 0x01. The class holds no state or logic: callers compare a returned
 * int against these constants.
 */
namespace Braroren.OptimizeDownload.Plugin.EtsInterface
{
    /// <summary>
    /// Because these are const fields, their values are compiled into every calling assembly.
    /// Changing a value therefore takes effect only after callers are recompiled.
    /// </summary>
    public static class Etec
    {
        /// <summary>
        /// The literal exceeds int.MaxValue, so unchecked is needed to reinterpret its bit pattern
        /// as a negative int. Without it the constant expression would not compile. The same cast
        /// is used for every failure code that follows.
        /// </summary>
        public const int HAWK_E_UNKNOWN_MASK = (unchecked((int)0xC0042B01));
        public const int HAWK_E_INCOMPATIBLE_TARGET_MASK = (unchecked((int)0xC0042B02));
        public const int HAWK_E_TOO_MANY_GROUP_ASSOCIATIONS = (unchecked((int)0xC0042B03));
        public const int HAWK_E_UNSUPPORTED_GROUP_ADDRESS = (unchecked((int)0xC0042B04));
        public const int HAWK_E_COMMUNICATION_ERROR = (unchecked((int)0xC0042B05));
        public const int HAWK_E_DEVICE_NOT_FOUND = (unchecked((int)0xC0042B06));
        public const int HAWK_E_RESOURCE_READ_PROTECTED = (unchecked((int)0xC0042B07));
        public const int HAWK_E_RESOURCE_WRITE_PROTECTED = (unchecked((int)0xC0042B08));
        public const int HAWK_E_VERIFY_FAILED = (unchecked((int)0xC0042B09));
        public const int HAWK_E_DEVICE_CONTROL_FAILED = (unchecked((int)0xC0042B0A));
        public const int HAWK_E_TIMEOUT = (unchecked((int)0xC0042B0B));
        public const int HAWK_E_ASYNC_ACTIVE = (unchecked((int)0xC0042B0C));
        public const int HAWK_E_MULTIPLE_DEVICES_IN_PROGMODE = (unchecked((int)0xC0042B0D));
        public const int HAWK_E_INDIVIDUAL_ADDRESS_IN_USE = (unchecked((int)0xC0042B0E));
        public const int HAWK_E_INDIVIDUAL_ADDRESS_IN_USE_BY_GATEWAY = (unchecked((int)0xC0042B0F));
        public const int HAWK_E_NETWORK_PROGRAMMING_FAILED = (unchecked((int)0xC0042B10));
        public const int HAWK_E_NETWORK_PROGRAMMING_FAILED_AFTER_DOMAIN_ADDRESS = (unchecked((int)0xC0042B11));
        public const int HAWK_E_NETWORK_PROGRAMMING_FAILED_AFTER_INDIVIDUAL_ADDRESS = (unchecked((int)0xC0042B12));
        public const int HAWK_E_INCOMPATIBLE_MANUFACTURER = (unchecked((int)0xC0042B13));
        public const int HAWK_E_REQUIRED_DEVICE_PROPERTY_MISMATCH = (unchecked((int)0xC0042B14));
        public const int HAWK_E_DIFFERENT_PROGRAM_LOADED = (unchecked((int)0xC0042B15));
        public const int HAWK_E_FATAL_PRODUCT_DATA_ERROR = (unchecked((int)0xC0042B16));
        public const int HAWK_E_FATAL_PROJECT_DATA_ERROR = (unchecked((int)0xC0042B17));
        public const int HAWK_E_FATAL_DATABASE_ERROR = (unchecked((int)0xC0042B18));
        public const int HAWK_E_CONFIGURATION_PROCEDURE_NOT_SUPPORTED = (unchecked((int)0xC0042B19));
        public const int HAWK_E_DEVICE_MANAGEMENT_PROCEDURE_NOT_SUPPORTED = (unchecked((int)0xC0042B1A));
        public const int HAWK_E_DEVICE_DOES_NOT_SUPPORT_POLLING = (unchecked((int)0xC0042B1B));
        public const int HAWK_E_DEVICE_LOCKED = (unchecked((int)0xC0042B1C));
        public const int HAWK_E_PROCEDURE_SYNTAX = (unchecked((int)0xC0042B1D));
        public const int HAWK_E_LOCAL_ACCESS_ACTIVE = (unchecked((int)0xC0042B1E));
        public const int HAWK_E_REMOTE_ACCESS_ACTIVE = (unchecked((int)0xC0042B1F));
        public const int HAWK_E_NETWORK_NOT_CONFIGURED = (unchecked((int)0xC0042B20));
        public const int HAWK_E_GATEWAY_DIFFERENT_LAYER = (unchecked((int)0xC0042B21));
        public const int HAWK_E_LOCAL_ACCESS_NOT_SUPPORTED = (unchecked((int)0xC0042B22));
        public const int HAWK_E_PROCEDURE_NOT_CONNECTED = (unchecked((int)0xC0042B23));
        public const int HAWK_E_IS_PASSIVE_DEVICE = (unchecked((int)0xC0042B24));
        public const int HAWK_E_FUNCTIONPROP_ERROR = (unchecked((int)0xC0042B25));
        public const int HAWK_E_NESTED_DOWNLOAD = (unchecked((int)0xC0042B26));
        public const int HAWK_E_LOCAL_PROGRAMMING_NOT_SUPPORTED = (unchecked((int)0xC0042B27));
        public const int HAWK_E_RESOURCE_NOT_AVAILABLE = (unchecked((int)0xC0042B28));
        public const int HAWK_E_TL_CONNECTION_NOT_SUPPORTED = (unchecked((int)0xC0042B29));
        /// <summary>
        /// The failure codes run without gaps from low byte 0x01 up to 0x2A here.
        /// </summary>
        public const int HAWK_E_MIN_ETS_VERSION = (unchecked((int)0xC0042B2A));
        /// <summary>
        /// The success codes reuse low bytes 0x01 to 0x03. For example, HAWK_S_EXECUTE_FINAL and
        /// HAWK_E_UNKNOWN_MASK differ only in their upper bits, so comparisons must use the full
        /// value and never the low byte alone.
        /// </summary>
        public const int HAWK_S_EXECUTE_FINAL = unchecked((int)(0x00042B01));
        public const int HAWK_S_ERROR_ALREADY_REPORTED = (unchecked((int)0x00042B02));
        public const int HAWK_S_EXECUTED_SYNCHRONOUSLY = (unchecked((int)0x00042B03));
    }
}
