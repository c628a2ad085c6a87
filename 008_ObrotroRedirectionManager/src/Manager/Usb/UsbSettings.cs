/*
 * Wraps one UsbSettingsData record behind properties for how new and already attached USB devices
 * are handled, with both actions starting at Ask. The properties read and write that record
 * directly, and Get and Set exchange it whole. The static ToString and FromString convert a
 * UsbInsertionAction to and from its exact name, so their outputs round-trip.
 */
using System.IO;
using Obrotro.RedirectionManager.COM;

namespace Obrotro.RedirectionManager.Manager.Usb
{
    public class UsbSettings : IUsbSettings
    {
        private UsbSettingsData _data = new UsbSettingsData();

        public UsbSettings()
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();

            // Only the two actions are set here. The read-only flags keep whatever UsbSettingsData
            // starts with.
            _data.NewDevices = UsbInsertionAction.Ask;
            _data.ExistingDevices = UsbInsertionAction.Ask;
        }

        /// <inheritdoc />
        public UsbInsertionAction ExistingDevices { get => _data.ExistingDevices; set => _data.ExistingDevices = value; }

        /// <inheritdoc />
        public UsbInsertionAction NewDevices { get => _data.NewDevices; set => _data.NewDevices = value; }

        /// <inheritdoc />
        public bool ExistingDevicesReadOnly { get => _data.ExistingDevicesReadOnly; set => _data.ExistingDevicesReadOnly = value; }

        /// <inheritdoc />
        public bool NewDevicesReadOnly { get => _data.NewDevicesReadOnly; set => _data.NewDevicesReadOnly = value; }

        /// <inheritdoc />
        public UsbSettingsData Get()
        {
            return _data;
        }

        /// <inheritdoc />
        public void Set(UsbSettingsData data)
        {
            // Replaces the record, so later property writes go to the new one.
            _data = data;
        }

        /// <summary>
        /// A value cast from an int outside Always, Ask and Ignore throws InvalidDataException.
        /// </summary>
        public static string ToString(UsbInsertionAction action)
        {
            switch (action)
            {
                case UsbInsertionAction.Always:
                    return "Always";
                case UsbInsertionAction.Ask:
                    return "Ask";
                case UsbInsertionAction.Ignore:
                    return "Ignore";
                default:
                    throw new InvalidDataException("Unrecognised UsbInsertAction passed in.");
            }
        }

        public static UsbInsertionAction FromString(string value)
        {
            // Matching is exact and case-sensitive, so FromString("ask") throws
            // InvalidDataException. So does null, which matches no case.
            switch (value)
            {
                case "Always":
                    return UsbInsertionAction.Always;
                case "Ask":
                    return UsbInsertionAction.Ask;
                case "Ignore":
                    return UsbInsertionAction.Ignore;
                default:
                    throw new InvalidDataException("Unrecognised UsbInsertAction string \"" + value + "\" passed in.");
            }
        }
    }
}
