/*
 * Logs one telemetry event through a native wrapper library. LogEvent pairs each name with the
 * value at the same index, then takes the wrapper's context through create, attach sink, add each
 * property, send and destroy. Every wrapper call except destroy returns a TelemetryError, and
 * LogEvent stops at the first result that is not success and hands it back.
 * TelemetryPropertiesList mirrors a native list of properties and copies its entries into managed
 * TelemetryProperty structs, after checking the count against the capacity.
 */
using System;
using System.Runtime.InteropServices;

namespace Obrotro.IcaTelemetry
{
    // Use [DllImport] to import the library into the project
    class TelemetryHelper
    {
        /// <summary>
        /// Each import below names this DLL and binds to the export whose name matches the method.
        /// </summary>
        private const string IcaTelemetryWrapper = "ICATelemetryWrapper.dll";

        [DllImport(IcaTelemetryWrapper, EntryPoint = "WrapperTelemetryContextCreate")]
        public static extern TelemetryError WrapperTelemetryContextCreate(string domain, out IntPtr pTelemOut);
        [DllImport(IcaTelemetryWrapper, EntryPoint = "WrapperTelemetryContextAttachSink")]
        public static extern TelemetryError WrapperTelemetryContextAttachSink(IntPtr pTelem);
        [DllImport(IcaTelemetryWrapper, EntryPoint = "WrapperTelemetryContextDestroy")]
        public static extern void WrapperTelemetryContextDestroy([In] IntPtr pTelem);
        [DllImport(IcaTelemetryWrapper, EntryPoint = "WrapperTelemetryContextAddProperties")]
        public static extern TelemetryError WrapperTelemetryContextAddProperties([In] IntPtr pTelem, out IntPtr pPropertiesOut);
        [DllImport(IcaTelemetryWrapper, EntryPoint = "WrapperTelemetryContextAddProperty")]
        public static extern TelemetryError WrapperTelemetryContextAddProperty([In] IntPtr pTelem, string propertyName, string propertyValue);
        [DllImport(IcaTelemetryWrapper, EntryPoint = "WrapperTelemetryContextSend")]
        public static extern TelemetryError WrapperTelemetryContextSend([In] IntPtr pTelem, string messageType);
        [DllImport(IcaTelemetryWrapper, EntryPoint = "WrapperTelemetryContextSendWithProperties")]
        public static extern TelemetryError WrapperTelemetryContextSendWithProperties([In] IntPtr pTelem, string messageType, out IntPtr pPropertiesOut);

        /// <summary>
        /// Returns TELEMETRY_ERROR_FAILURE when the arrays differ in length, before any native call
        /// is made. With two empty arrays the loop is skipped and an event with no properties is
        /// still sent. msgType defaults to an empty string, which is passed to the send call.
        /// </summary>
        public static TelemetryError LogEvent(string[] names, string[] values, string domain, string msgType = "")
        {
            if (names.Length != values.Length)
            {
                return TelemetryError.TELEMETRY_ERROR_FAILURE;
            }

            TelemetryError result = WrapperTelemetryContextCreate(domain, out IntPtr pTelem);

            // Returns at once when creation fails, so only a successful create leads on to the
            // destroy call below.
            if (result != TelemetryError.TELEMETRY_ERROR_SUCCESS) return result;

            result = WrapperTelemetryContextAttachSink(pTelem);
            if (result == TelemetryError.TELEMETRY_ERROR_SUCCESS)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    result = WrapperTelemetryContextAddProperty(pTelem, names[i], values[i]);
                    // Stops at the first rejected property, so later properties are not added and
                    // the send is skipped. The failing code is what gets returned.
                    if (result != TelemetryError.TELEMETRY_ERROR_SUCCESS) break;
                }

                if (result == TelemetryError.TELEMETRY_ERROR_SUCCESS)
                {
                    result = WrapperTelemetryContextSend(pTelem, msgType);
                }
            }

            // Reached after every attach, add or send outcome, so a created context is destroyed
            // whether or not the event went out.
            WrapperTelemetryContextDestroy(pTelem);
            return result;
        }
    }

    internal struct TelemetryPropertiesList
    {
        public UIntPtr capacity;       // Can read (In the struct the memory has already been allocated).
        public UIntPtr size;           // Read as a limit and also to set the number of properties.
        public IntPtr props;        // We add new properties here directly.

        /// <summary>
        /// Retrieves telemetry properties from the native memory.
        /// </summary>
        /// <returns>An array of <see cref="TelemetryProperty"/> containing the telemetry properties.</returns>
        /// <exception cref="ArgumentException">Thrown when size is zero or greater than the capacity.</exception>
        /// <exception cref="IndexOutOfRangeException">Thrown when the property index is out of bounds.</exception>
        public TelemetryProperty[] GetProperties()
        {
            // Rejects an empty list, and a size beyond capacity, before anything is read from
            // native memory.
            if (size == UIntPtr.Zero || size.ToUInt64() > capacity.ToUInt64())
            {
                throw new ArgumentException("Invalid size or capacity.");
            }

            TelemetryProperty[] properties = new TelemetryProperty[(int)size];
            int propertySize = Marshal.SizeOf(typeof(TelemetryProperty));

            for (int i = 0; i < (int)size; i++)
            {
                // Entries lie back to back, so entry i starts i * propertySize bytes past props.
                // For example, with a 16-byte struct, entry 2 is read at props + 32.
                IntPtr currentPointer = new IntPtr(props.ToInt64() + i * propertySize);
                // Refuses any address at or past the end of the capacity-sized block.
                if (currentPointer.ToInt64() >= props.ToInt64() + (int)capacity * propertySize)
                {
                    throw new IndexOutOfRangeException("Property index out of bounds.");
                }
                properties[i] = (TelemetryProperty)Marshal.PtrToStructure(currentPointer, typeof(TelemetryProperty));
            }

            return properties;
        }
    }
}
