/*
 * Holds one UsbSettingsData value for the IUsbSettings interface, with properties that read and
 * write its fields. It also provides string conversion for UsbInsertionAction using the exact
 * names Always, Ask and Ignore.
 */
using Obrotro.RedirectionManager.COM;
using System.IO;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager.Manager.Usb
{
    public class UsbSettings : IUsbSettings
    {
        private UsbSettingsData _data;

        public UsbInsertionAction ExistingDevices
        {
            get => _data.ExistingDevices;
            set => _data.ExistingDevices = value;
        }

        public bool ExistingDevicesReadOnly
        {
            get => _data.ExistingDevicesReadOnly;
            set => _data.ExistingDevicesReadOnly = value;
        }

        public UsbInsertionAction NewDevices
        {
            get => _data.NewDevices;
            set => _data.NewDevices = value;
        }

        public bool NewDevicesReadOnly
        {
            get => _data.NewDevicesReadOnly;
            set => _data.NewDevicesReadOnly = value;
        }

        /// <summary>
        /// Both insertion actions start as Ask; the two read-only flags are not set here and keep
        /// the bool default, false.
        /// </summary>
        public UsbSettings()
        {
            using var traceEntryExit = Tracer.TraceEntryExit();
            _data = new UsbSettingsData
            {
                NewDevices = UsbInsertionAction.Ask,
                ExistingDevices = UsbInsertionAction.Ask
            };
        }

        public UsbSettingsData Get()
        {
            return _data;
        }

        /// <summary>
        /// The properties above read the replaced value from then on.
        /// </summary>
        public void Set(UsbSettingsData data)
        {
            _data = data;
        }

        /// <summary>
        /// Any enum value outside the three named ones throws InvalidDataException instead of
        /// returning a string.
        /// </summary>
        public static string ToString(UsbInsertionAction action)
        {
            switch (action)
            {
                case UsbInsertionAction.Always: return "Always";
                case UsbInsertionAction.Ask: return "Ask";
                case UsbInsertionAction.Ignore: return "Ignore";
                default: throw new InvalidDataException("Unrecognised UsbInsertAction passed in.");
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "ask" or " Ask" throws; a null value also falls
        /// to default and throws.
        /// </summary>
        public static UsbInsertionAction FromString(string value)
        {
            switch (value)
            {
                case "Always": return UsbInsertionAction.Always;
                case "Ask": return UsbInsertionAction.Ask;
                case "Ignore": return UsbInsertionAction.Ignore;
                default: throw new InvalidDataException("Unrecognised UsbInsertAction string \"" + value + "\" passed in.");
            }
        }
    }
}
