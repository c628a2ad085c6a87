// Stand-in for the session engine: the engine's side of the USB, input (CTXICA), IME and webcam
// virtual channels, holding the state those channels keep for one session and answering the
// managers' requests from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace RedirectionManagerHost
{
    /// <summary>A USB device known to the engine.</summary>
    public sealed class HostUsbDevice
    {
        public string Id;
        public string Name;
        public string Vid = "0000";
        public string Pid = "0000";
        public string Release = "0100";
        public string Connection = "Local";
        public bool Generic = true;
    }

    /// <summary>CTXGUSB: device list, attach / release, redirection mode, insertion policy.</summary>
    public sealed class UsbChannel : VirtualChannel
    {
        readonly List<HostUsbDevice> devices = new List<HostUsbDevice>();

        public UsbChannel(Action<string> log) : base("CTXGUSB", log)
        {
        }

        public string NewDevices { get; private set; } = "Ask";

        public string ExistingDevices { get; private set; } = "Ignore";

        public IList<HostUsbDevice> Devices
        {
            get { lock (devices) return devices.ToList(); }
        }

        public HostUsbDevice Find(string id)
        {
            lock (devices) return devices.FirstOrDefault(d => d.Id == id);
        }

        /// <summary>A device is plugged in: the policy for new devices says what happens.</summary>
        public void Plug(HostUsbDevice device)
        {
            lock (devices) devices.Add(device);
            Log($"USB: plugged {device.Name} ({device.Id}), new devices: {NewDevices}");
            if (NewDevices == "Always")
            {
                device.Connection = "ThisSession";
            }
            else if (NewDevices == "Ask")
            {
                Send("<USBInsertionAction SessionStart=\"false\"><Item><DeviceName>" + SecurityElement.Escape(device.Name)
                     + "</DeviceName><DeviceID>" + SecurityElement.Escape(device.Id) + "</DeviceID></Item></USBInsertionAction>");
            }
        }

        /// <summary>A device is unplugged: the engine forgets it; false when it knew no such device.</summary>
        public bool Unplug(string id)
        {
            lock (devices)
            {
                if (devices.RemoveAll(d => d.Id == id) == 0)
                {
                    return false;
                }
            }
            Log($"USB: unplugged {id}");
            return true;
        }

        protected override void OnOpened()
        {
            Send("<USBDriverStatus>Ready</USBDriverStatus>");
        }

        protected override void OnMessage(XElement message)
        {
            switch (message.Name.LocalName)
            {
                case "USBDeviceList":
                    Send(DeviceList());
                    break;
                case "USBRetrieveSettings":
                    Send("<USBRetrieveSettings><NewDevices ReadOnly=\"false\">" + NewDevices + "</NewDevices>"
                         + "<ExistingDevices ReadOnly=\"false\">" + ExistingDevices + "</ExistingDevices></USBRetrieveSettings>");
                    break;
                case "USBStoreSettings":
                    NewDevices = Text(message, "NewDevices") ?? NewDevices;
                    ExistingDevices = Text(message, "ExistingDevices") ?? ExistingDevices;
                    break;
                case "USBDeviceAttach":
                    SetConnection(Text(message, "DeviceID"), "ThisSession");
                    break;
                case "USBDeviceRelease":
                    SetConnection(Text(message, "DeviceID"), "Local");
                    break;
                case "USBSetRedirectionMode":
                    HostUsbDevice device = Find(Text(message, "DeviceID"));
                    if (device != null)
                    {
                        device.Generic = Text(message, "Generic") == "true";
                    }
                    break;
                case "USBInsertionAction":
                    foreach (XElement action in message.Elements())
                    {
                        SetConnection(Text(action, "DeviceID"), action.Name.LocalName == "USBDeviceAttach" ? "ThisSession" : "Local");
                    }
                    break;
            }
        }

        void SetConnection(string id, string connection)
        {
            HostUsbDevice device = Find(id);
            if (device != null)
            {
                device.Connection = connection;
                Log($"USB: {device.Name} ({id}) is now {connection}");
            }
        }

        string DeviceList()
        {
            var builder = new StringBuilder("<USBDeviceList>");
            foreach (HostUsbDevice d in Devices)
            {
                builder.Append("<Item><DeviceName>").Append(SecurityElement.Escape(d.Name)).Append("</DeviceName>")
                       .Append("<DeviceID>").Append(SecurityElement.Escape(d.Id)).Append("</DeviceID>")
                       .Append("<InterfaceNumber>0</InterfaceNumber>")
                       .Append("<Connection>").Append(d.Connection).Append("</Connection>")
                       .Append("<DeviceType>").Append(d.Generic ? "generic" : "optimized").Append("</DeviceType>")
                       .Append("<OptiEnabled>false</OptiEnabled>")
                       .Append("<RedirectionMode>").Append(d.Generic ? "true" : "false").Append("</RedirectionMode>")
                       .Append("<DenyRule>false</DenyRule>")
                       .Append("<VID>").Append(d.Vid).Append("</VID><PID>").Append(d.Pid).Append("</PID>")
                       .Append("<Release>").Append(d.Release).Append("</Release>")
                       .Append("<ParentDisplayName></ParentDisplayName></Item>");
            }
            return builder.Append("</USBDeviceList>").ToString();
        }
    }

    /// <summary>CTXICA: the relative mouse settings.</summary>
    public sealed class InputChannel : VirtualChannel
    {
        public InputChannel(Action<string> log) : base("CTXICA ", log)
        {
        }

        public bool HostSupported = true;
        public bool FeatureSupported = true;
        public bool EnableRelativeMouse;
        public bool ConstrainToWindow;
        public bool ScaleMouseInput;

        protected override void OnMessage(XElement message)
        {
            switch (message.Name.LocalName)
            {
                case "ReqRelativeMouseData":
                    Send("<RespRelativeMouseData><HostSupported>" + Flag(HostSupported) + "</HostSupported>"
                         + "<FeatureSupported>" + Flag(FeatureSupported) + "</FeatureSupported>"
                         + "<EnableRelativeMouse>" + Flag(EnableRelativeMouse) + "</EnableRelativeMouse>"
                         + "<ConstrainToWindow>" + Flag(ConstrainToWindow) + "</ConstrainToWindow>"
                         + "<ScaleMouseInput>" + Flag(ScaleMouseInput) + "</ScaleMouseInput></RespRelativeMouseData>");
                    break;
                case "SetRelativeMouseData":
                    EnableRelativeMouse = Text(message, "EnableRelativeMouse") == "true";
                    ConstrainToWindow = Text(message, "ConstrainToWindow") == "true";
                    ScaleMouseInput = Text(message, "ScaleMouseInput") == "true";
                    break;
            }
        }

        static string Flag(bool value) => value ? "true" : "false";
    }

    /// <summary>CTXIME: the local IME mode.</summary>
    public sealed class ImeChannel : VirtualChannel
    {
        public ImeChannel(Action<string> log) : base("CTXIME ", log)
        {
        }

        public string Mode = "Off";
        public string LearnMoreUrl = "http://127.0.0.1/ime";
        public string PageShown = "Yes";

        protected override void OnOpened()
        {
            Send("<LocalIMEDriverStatus>Ready</LocalIMEDriverStatus>");
        }

        protected override void OnMessage(XElement message)
        {
            switch (message.Name.LocalName)
            {
                case "LocalIMERetrieveSettings":
                    Send("<LocalIMERetrieveSettings><FeatureState>" + Mode + "</FeatureState>"
                         + "<LearnMoreURL>" + SecurityElement.Escape(LearnMoreUrl) + "</LearnMoreURL>"
                         + "<IsIMEPageShown>" + PageShown + "</IsIMEPageShown></LocalIMERetrieveSettings>");
                    break;
                case "LocalIMEStoreSettings":
                    Mode = Text(message, "LocalIMEMode") ?? Mode;
                    break;
            }
        }
    }

    /// <summary>CTXWC: the webcam background effect.</summary>
    public sealed class WebcamChannel : VirtualChannel
    {
        public WebcamChannel(Action<string> log) : base("CTXWC  ", log)
        {
        }

        public bool BackgroundEffect;

        protected override void OnMessage(XElement message)
        {
            switch (message.Name.LocalName)
            {
                case "ReqBEffectData":
                    Send("<RespBEffectData><BEffectEnabled>" + (BackgroundEffect ? "true" : "false") + "</BEffectEnabled></RespBEffectData>");
                    break;
                case "SetBEffectData":
                    BackgroundEffect = Text(message, "BEffectEnabled") == "true";
                    break;
            }
        }
    }
}
