/*
 * Tracks whether the host's local IME driver is ready and exchanges IME settings with it as XML
 * over the channel chosen by Constants.VC_CTXIME. ProcessData handles two host messages. A driver
 * status message sets the inherited isActive flag and raises a status change, and a settings reply
 * fills SettingsData and pulses its monitor. RetrieveSettings sends a request and waits on that
 * monitor, while StoreSettings sends without waiting, and both send nothing while isActive is
 * false. PipeStateChange and Stop clear isActive, and PipeStateChange also wakes a waiting
 * RetrieveSettings.
 */
namespace Obrotro.RedirectionManager.Manager.LocalIME
{
    using Obrotro.Diagnostics.Tracing;
    using Obrotro.RedirectionManager.COM;
    using Obrotro.RedirectionManager.Manager.Common;
    using System;
    using System.Security.Permissions;
    using System.Text;
    using System.Threading;
    using System.Xml;

    /// <summary>
    /// public class to manage the local IME operations
    /// </summary>
    public sealed class LocalIMEManager : RedirectionManagerBase, ILocalIMEManager
    {
        /// <summary>
        /// Serves both as the monitor pairing RetrieveSettings with ProcessData and as the object
        /// returned to callers, so each settings reply changes what earlier callers hold.
        /// </summary>
        private readonly LocalIMESettings SettingsData = new LocalIMESettings();

        /// <summary>
        /// this is the constructor where it really does something, initializing the Data Transfer channel
        /// </summary>
        /// <param name="sessionUniqueId"></param>
        /// <param name="callbacks"></param>
        /// <param name="parent"></param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public LocalIMEManager(
            int sessionUniqueId,
            InteropCallback callbacks,
            Win32WindowHandle parent)
            : base(sessionUniqueId, callbacks, Constants.VC_CTXIME, parent, true)
        {
            using (new TraceModule<MyTraceModuleInstaller>().TraceEntryExit())
            {
            }
        }
        /// <summary>
        /// ProcessData: =+ This class method processes the data received from the host's Local IME Manager to obtain what flags are to be set/returned
        /// </summary>
        /// <param name="data">byte[] </param>
        protected override void ProcessData(byte[] data)
        {
            using (new TraceModule<MyTraceModuleInstaller>().TraceEntryExit())
            {
                var stream = new System.IO.MemoryStream(data);
                var ReadSettings = new XmlReaderSettings
                {
                    XmlResolver = null,
                    MaxCharactersInDocument = 0,
                    MaxCharactersFromEntities = 0,
                    DtdProcessing = DtdProcessing.Prohibit
                };

                using (var reader = XmlReader.Create(stream, ReadSettings))
                {
                    if (reader.Read())
                    {
                        TraceModule<MyTraceModuleInstaller>.TraceInformation("LocalIMEManager::ProcessData : processing tag {0} ", reader.Name);
                        switch (reader.Name)
                        {
                            case "LocalIMEDriverStatus":
                                // Read moves to the element's text, and only the exact text Ready
                                // makes the driver active:
                                // <LocalIMEDriverStatus>Ready</LocalIMEDriverStatus> sets isActive
                                // true, while ready or any other text sets it false.
                                if (reader.Read())
                                {
                                    isActive = reader.Value == "Ready";
                                    OnStatusActiveChanged();
                                }

                                break;
                            case "LocalIMERetrieveSettings":
                                // Held across all three fields so the waiting RetrieveSettings
                                // sees them together. ReadToFollowing is forward-only, so the
                                // fields must arrive in this order, and an absent one keeps its
                                // previous value.
                                Monitor.Enter(SettingsData);
                                try
                                {
                                if (reader.ReadToFollowing("FeatureState"))
                                {
                                    // Enum.Parse throws on a name it does not know, and when that
                                    // happens the Exit below still runs.
                                    SettingsData.FeatureState = (LocalIMEMode)Enum.Parse(
                                                typeof(LocalIMEMode), reader.ReadString());
                                }

                                if (reader.ReadToFollowing("LearnMoreURL"))
                                {
                                    SettingsData.LearnMoreURL = reader.ReadString();
                                }

                                if (reader.ReadToFollowing("IsIMEPageShown"))
                                {
                                    // A value must match an enum name exactly, including case. If
                                    // either parse throws, the Pulse below is skipped, so the
                                    // waiter runs into its timeout.
                                    SettingsData.IsIMEPageShown = (IMEPageShownMode)Enum.Parse(
                                            typeof(IMEPageShownMode), reader.ReadString());
                                }

                                Monitor.Pulse(SettingsData);
                                }
                                finally
                                {
                                    Monitor.Exit(SettingsData);
                                }
                                break;
                            default:
                                // The whole payload is decoded as UTF-8 for the trace, not just
                                // the tag name.
                                TraceModule<MyTraceModuleInstaller>.TraceError("LocalIMEManager::ProcessData : unknown tag {0}", Encoding.UTF8.GetString(data));
                                break;
                        }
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
        public bool StoreSettings(ILocalIMESettings settings)
        {
            using (new TraceModule<MyTraceModuleInstaller>().TraceEntryExit())
            {
                // The cast throws InvalidCastException for an ILocalIMESettings of another class.
                // Only FeatureState is sent, as its enum name, for example
                // <LocalIMEStoreSettings><LocalIMEMode>Off</LocalIMEMode></LocalIMEStoreSettings>.
                var data = (LocalIMESettings)settings;
                if (isActive)
                {
                    var builder = new StringBuilder("<LocalIMEStoreSettings>");
                    builder.Append("<LocalIMEMode>");
                    builder.Append(data.FeatureState.ToString());
                    builder.Append("</LocalIMEMode>");
                    builder.Append("</LocalIMEStoreSettings>");
                    TransmitData(builder.ToString());
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation("LocalIMEManager::StoreSettings : LocalIME manager is not active");
                }

                // The result reports only whether a message was sent, not whether the host applied
                // it.
                return isActive;
            }
        }

        /// <summary>
        /// RetrieveSettings
        /// </summary>
        /// <returns>LocalIMESettings</returns>
        public ILocalIMESettings RetrieveSettings()
        {
            using (new TraceModule<MyTraceModuleInstaller>().TraceEntryExit())
            {
                // Returned unchanged, with IMEMode Off and an empty LearnMoreURL, when the driver
                // is inactive or goes inactive while waiting.
                ILocalIMESettings settings = new LocalIMESettings();
                int retries = 2;
                if (isActive)
                {
                    // Locking before sending means the reply's ProcessData blocks until Wait
                    // releases the monitor, so its pulse cannot come before the wait starts.
                    Monitor.Enter(SettingsData);
                    TransmitData("<LocalIMERetrieveSettings></LocalIMERetrieveSettings>");
                    // With a silent host, the first 5000 ms wait times out, PipeStateChange marks
                    // the manager inactive, and retries drops to 1 with Attempt = 1 traced. The
                    // second wait also times out, PipeStateChange now does nothing, and retries
                    // reaches 0, so the loop ends after about 10 seconds. The request is never
                    // resent.
                    do
                    {
                        if (Monitor.Wait(SettingsData, 5000))
                        {
                            break;
                        }
                        
                        // This thread still holds the monitor here; Monitor is re-entrant, so
                        // PipeStateChange's own Enter succeeds.
                        PipeStateChange(false);
                        retries--;
                        TraceModule<MyTraceModuleInstaller>.TraceError(
                            "LocalIMEManager::RetrieveSettings : Timeout while waiting for LocalIMESettings. Attempt = {0}",
                            retries);
                    }
                    while (retries > 0);
                    
                    // A timeout clears isActive through PipeStateChange, so the shared data is
                    // returned only if no pipe loss was seen while waiting.
                    if (isActive)
                    {
                        settings = SettingsData;
                    }

                    Monitor.Exit(SettingsData);
                }

                return settings;
            }
        }
        /// <summary>
        /// PipeStateChange
        /// </summary>
        /// <param name="newActiveState"></param>
        protected override void PipeStateChange(bool newActiveState)
        {
            using (new TraceModule<MyTraceModuleInstaller>().TraceEntryExit())
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation("New state: {0}", newActiveState);
                // Acts only on a change from active to inactive, so repeated loss reports raise
                // the status change once. The pulse lets a blocked RetrieveSettings stop waiting
                // early.
                if (isActive && !newActiveState)
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation("LocalIMEManager::PipeStateChange : We seem to have lost the pipe");
                    isActive = false;
                    OnStatusActiveChanged();
                    Monitor.Enter(SettingsData);
                    Monitor.Pulse(SettingsData);
                    Monitor.Exit(SettingsData);
                }
            }
        }
        /// <summary>
        /// Stop
        /// </summary>
        public override void Stop()
        {
            using (new TraceModule<MyTraceModuleInstaller>().TraceEntryExit())
            {
                // The flag is cleared and the status change raised before OnStopped and the base
                // stop. StoreSettings and RetrieveSettings then send nothing while the flag stays
                // false.
                isActive = false;
                OnStatusActiveChanged();
                OnStopped();
                base.Stop();
            }
        }
    }
}
