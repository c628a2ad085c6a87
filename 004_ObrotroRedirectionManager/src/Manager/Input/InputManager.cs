/*
 * Exchanges relative-mouse settings with the host as small XML messages over the channel chosen by
 * Constants.VC_CTXICA. StoreSettings sends a SetRelativeMouseData message and does not wait for an
 * answer. RetrieveSettings sends ReqRelativeMouseData and blocks on the monitor of _settingsdata
 * until ProcessData fills that object from the host's reply and pulses it, or until
 * PipeStateChange pulses it after pipe loss. The single _settingsdata instance is both the lock
 * and the object handed back to callers, so each later reply changes what earlier callers hold.
 */
namespace Obrotro.RedirectionManager.Manager.Input
{
    using Obrotro.Diagnostics.Tracing;
    using Obrotro.RedirectionManager.COM;
    using Obrotro.RedirectionManager.Manager.Common;
    using System;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// Relative Mouse Redirection Interface declaration
    /// </summary>
    public sealed class InputManager : RedirectionManagerBase, IInputManager
    {
        /// <summary>
        /// holds the settings data
        /// </summary>
        private readonly InputSettings _settingsdata = new InputSettings();

        /// <summary>
        /// Initializes a new instance of the InputManager class
        /// </summary>
        /// <param name="sessionUniqueId"></param>
        /// <param name="callbacks"></param>
        /// <param name="parent"></param>
        public InputManager(int sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent)
            : base(sessionUniqueId, callbacks, Constants.VC_CTXICA, parent, false)
        {
            using (new TraceModule<MyTraceModuleInstaller>().TraceEntryExit())
            {
            }
        }

        /// <summary>
        /// This class method processes the data received from the host's Keyboard Manager to obtain what flags are to be set/returned
        /// </summary>
        /// <param name="data">byte[] </param>
        protected override void ProcessData(byte[] data)
        {
            using (new TraceModule<MyTraceModuleInstaller>().TraceEntryExit())
            {
                var stream = new System.IO.MemoryStream(data);
                var readerSettings = new XmlReaderSettings();
                readerSettings.XmlResolver = null;
                readerSettings.MaxCharactersInDocument =
                    readerSettings.MaxCharactersFromEntities = 0;
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;

                using (var reader = XmlReader.Create(stream, readerSettings))
                {
                    System.Diagnostics.Trace.WriteLine("Received: " + reader.ToString());
                    // Only the first node is examined, so a payload whose first node is not the
                    // RespRelativeMouseData element, such as one starting with an XML declaration,
                    // goes to the error trace and leaves the settings untouched.
                    if (reader.Read())
                    {
                        TraceModule<MyTraceModuleInstaller>.TraceInformation("InputManager::ProcessData: processing tag {0} ", reader.Name);
                        if (reader.Name == "RespRelativeMouseData")
                        {
                            // A RetrieveSettings caller holds this monitor until its Wait releases
                            // it, so this thread enters only once someone is already waiting, and
                            // its writes are seen together.
                            System.Threading.Monitor.Enter(_settingsdata);
                            try
                            {
                            // ReadToFollowing only moves forward, so the flags must arrive in the
                            // order read here; one sent before its predecessor is skipped and
                            // keeps its old value. A value is true only when it lowercases to
                            // "true": "True" gives true, while "1" or "yes" gives false.
                            if (reader.ReadToFollowing("HostSupported"))
                            {
                                _settingsdata.HostSupported = reader.ReadString().ToLower() == "true";
                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine("ProcessData: Failed to find HostSupported flag");
                            }

                            if (reader.ReadToFollowing("FeatureSupported"))
                            {
                                _settingsdata.FeatureSupported = reader.ReadString().ToLower() == "true";
                            }

                            if (reader.ReadToFollowing("EnableRelativeMouse"))
                            {
                                _settingsdata.EnableRelativeMouse = reader.ReadString().ToLower() == "true";
                            }

                            if (reader.ReadToFollowing("ConstrainToWindow"))
                            {
                                _settingsdata.ConstrainToWindow = reader.ReadString().ToLower() == "true";
                            }

                            if (reader.ReadToFollowing("ScaleMouseInput"))
                            {
                                _settingsdata.ScaleMouseInput = reader.ReadString().ToLower() == "true";
                            }

                            System.Threading.Monitor.Pulse(_settingsdata);
                            }
                            finally
                            {
                                System.Threading.Monitor.Exit(_settingsdata);
                            }
                        }
                        else
                        {
                            TraceModule<MyTraceModuleInstaller>.TraceError("InputManager::ProcessData Incorrect tag <{0}>detected", reader.Name);
                        }
                    }
                    else
                    {
                        TraceModule<MyTraceModuleInstaller>.TraceError("InputManager::ProcessData Failed to read data from engine");
                    }

                    stream.Close();
                }
            }
        }

        /// <summary>
        /// StoreSettings
        /// </summary>
        /// <param name="settings"></param>
        /// <returns>bool</returns>
        public bool StoreSettings(IInputSettings settings)
        {
            using (new TraceModule<MyTraceModuleInstaller>().TraceEntryExit())
            {
                InputSettings setting = (InputSettings)settings;
                // bool.ToString gives True or False, lowercased here, so the message looks like
                // <SetRelativeMouseData><EnableRelativeMouse>true</EnableRelativeMouse><ConstrainToWindow>false</ConstrainToWindow><ScaleMouseInput>false</ScaleMouseInput></SetRelativeMouseData>;
                // HostSupported and FeatureSupported are not sent.
                var builder = new StringBuilder("<SetRelativeMouseData>");
                builder.Append("<EnableRelativeMouse>");
                builder.Append(setting.EnableRelativeMouse.ToString().ToLower());
                builder.Append("</EnableRelativeMouse>");

                builder.Append("<ConstrainToWindow>");
                builder.Append(setting.ConstrainToWindow.ToString().ToLower());
                builder.Append("</ConstrainToWindow>");

                builder.Append("<ScaleMouseInput>");
                builder.Append(setting.ScaleMouseInput.ToString().ToLower());
                builder.Append("</ScaleMouseInput>");

                builder.Append("</SetRelativeMouseData>");

                System.Diagnostics.Trace.WriteLine("Sending settings: " + builder.ToString());

                TransmitData(builder.ToString());
                // True is returned once TransmitData returns; no host reply is awaited.
                return true;
            }
        }

        /// <summary>
        /// RetrieveSettings
        /// </summary>
        /// <returns></returns>
        public IInputSettings RetrieveSettings()
        {
            using (new TraceModule<MyTraceModuleInstaller>().TraceEntryExit())
            {
                IInputSettings settings = new InputSettings();
                // Holding the monitor before the request goes out makes a fast reply block in
                // ProcessData until Wait releases the lock, so its pulse cannot come before the
                // wait starts.
                System.Threading.Monitor.Enter(_settingsdata);
                int retries = 2;
                TransmitData("<ReqRelativeMouseData></ReqRelativeMouseData>");
                // The request is sent once and each pass only waits up to 5000 ms more, so a
                // silent host costs about 10 seconds over the two retries.
                do
                {
                    // Wait returns true when pulsed, whether by a reply in ProcessData or by
                    // PipeStateChange, and either ends the loop.
                    if (System.Threading.Monitor.Wait(_settingsdata, 5000))
                    {
                        break;
                    }

                    // This thread still holds the monitor here; Monitor is re-entrant, so the
                    // Enter inside PipeStateChange succeeds.
                    this.PipeStateChange(false);
                    retries--;
                }
                while (retries > 0);
                // The shared instance is returned whether or not a reply came, so after a timeout
                // it holds the last reply's values or the all-false defaults.
                settings = _settingsdata;
                System.Threading.Monitor.Exit(_settingsdata);
                return settings;
            }
        }

        /// <summary>
        /// This will be invoked whenever the Virtual Channel is suddenly closed by the host.
        /// This class method will close the connection and Signal the original thread
        /// that the state has changed
        /// </summary>
        /// <param name="newActiveState"></param>
        protected override void PipeStateChange(bool newActiveState)
        {
            TraceModule<MyTraceModuleInstaller>.TraceInformation("InputManager::PipeStateChange: Entry new state {0}", newActiveState);
            // Only pipe loss matters: the pulse lets a waiting RetrieveSettings return early
            // instead of sitting out its timeout.
            if (!newActiveState)
            {
                System.Threading.Monitor.Enter(_settingsdata);
                System.Threading.Monitor.Pulse(_settingsdata);
                System.Threading.Monitor.Exit(_settingsdata);
            }
        }
    }
}
