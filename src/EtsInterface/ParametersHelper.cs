/*
 * Wraps an unmanaged PARAMETERS list, reading and writing its PARAMETER entries by index through
 * pointer arithmetic. Clear, also run by the finalizer, frees each entry's data buffer and then
 * the array through the COM task allocator. GetValue and SetValue copy a parameter's data, sized
 * as its bit count rounded up to whole bytes, between managed arrays and that buffer.
 */
using System;
using System.Runtime.InteropServices;
using EIBA.Interop.EtecHawk;

namespace Braroren.OptimizeDownload.Plugin.EtsInterface
{
    internal class ParametersHelper
    {
        /// <summary>
        /// Clear updates this copy of the list header, not the caller's.
        /// </summary>
        private PARAMETERS _parameters;

        public ParametersHelper(
            PARAMETERS parameters
            )
        {
            _parameters = parameters;
        }

        ~ParametersHelper()
        {
            Clear();
        }

        public int Count
        {
            get { return (int)_parameters.cParameters; }
        }

        public PARAMETER this[
            int index
            ]
        {
            get
            {
                // Indices run from 0 to cParameters - 1.
                if (index < 0 || index >= _parameters.cParameters)
                {
                    throw new IndexOutOfRangeException();
                }

                IntPtr parameterPtr;
                // An entry lies at base + index * marshalled entry size; with entry size S, index
                // 2 is at base + 2S.
                if (IntPtr.Size == 4)
                {
                    parameterPtr = new IntPtr(_parameters.pParameters.ToInt32()
                        + (index * Marshal.SizeOf(typeof(PARAMETER))));
                }
                else
                {
                    parameterPtr = new IntPtr(_parameters.pParameters.ToInt64()
                        + (index * Marshal.SizeOf(typeof(PARAMETER))));
                }
                // Returns a copy of the structure; changes to it do not write back into the list
                // until it is assigned back.
                return (PARAMETER)Marshal.PtrToStructure(parameterPtr, typeof(PARAMETER));
            }
            set
            {
                if (index < 0 || index >= _parameters.cParameters)
                {
                    throw new IndexOutOfRangeException();
                }

                // Passing false to StructureToPtr leaves whatever the old entry pointed to in
                // place.
                Marshal.StructureToPtr(value, new IntPtr(_parameters.pParameters.ToInt64()
                    + (index * Marshal.SizeOf(typeof(PARAMETER)))), false);
            }
        }

        /// <summary>
        /// Zeroing the pointer afterwards makes a later call, such as the finalizer after an
        /// explicit Clear, free nothing again.
        /// </summary>
        public void Clear()
        {
            if (_parameters.pParameters != IntPtr.Zero)
            {
                for (int i = 0; i < this.Count; ++i)
                {
                    PARAMETER parameter = this[i];
                    if (parameter.pData != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(parameter.pData);
                    }
                }

                Marshal.FreeCoTaskMem(_parameters.pParameters);
                _parameters.pParameters = IntPtr.Zero;
            }
            _parameters.cParameters = 0;
        }

        internal byte[] GetValue(PARAMETER parameter)
        {
            // Null is returned when there is no buffer or no bits.
            if (parameter.pData == IntPtr.Zero || parameter.cBits == 0)
            {
                return null;
            }

            // Bits round up to whole bytes: 10 bits give 2.
            int length = (int)((parameter.cBits + 7) / 8);
            byte[] value = new byte[length];
            Marshal.Copy(parameter.pData, value, 0, length);
            return value;
        }

        internal void SetValue(ref PARAMETER parameter, byte[] value)
        {
            int length = (int)((parameter.cBits + 7) / 8);

            if (parameter.pData == IntPtr.Zero)
            {
                // The memory allocated here reaches the list once the parameter is assigned back
                // to it.
                parameter.pData = Marshal.AllocCoTaskMem(length);
            }

            // At most the parameter's byte length is copied; a shorter value leaves the remaining
            // bytes unchanged.
            Marshal.Copy(value, 0, parameter.pData, Math.Min(length, value.Length));
        }
    }
}
