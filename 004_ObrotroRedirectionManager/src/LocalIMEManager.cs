/*
 * Tracks whether the local IME driver on the remote side is ready and exchanges its settings over
 * the Constants.VC_CTXIME channel as XML messages. ProcessData sets the base class isActive flag
 * from LocalIMEDriverStatus messages and fills SettingsData from LocalIMERetrieveSettings replies,
 * pulsing its monitor for RetrieveSettings, which sends a request and waits. StoreSettings and
 * RetrieveSettings only contact the peer while isActive is true. Losing the pipe or calling Stop
 * clears isActive and calls OnStatusActiveChanged.
 */
using Obrotro.Diagnostics.Tracing;
using System;
using System.IO;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Xml;

namespace Obrotro.RedirectionManager
{
    //*********************************************************************************************
    // LOCAL IME MANAGER DEFINITION START
    //*********************************************************************************************

    public sealed class LocalIMEManager : RedirectionManagerBase
    {
        private const string SourceFile = @"C:\jenkins\workspace\e8b6cb80f3e91fc14e2261e3499adfc6\ObrotroReceiver\src\deprecated\RedirectionManager\Manager\LocalIME\LocalIMEManager.cs";

        /// <summary>
        /// Serves as both the lock object and the store for the latest reply; it is written only
        /// while its monitor is held.
        /// </summary>
        private readonly LocalIMESettings SettingsData = new LocalIMESettings();

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public LocalIMEManager(UInt32 sessionUniqueId, InteropCallback callbacks, Win32WindowHandle parent, Controller controller)
            : base(sessionUniqueId, callbacks, Constants.VC_CTXIME, parent, true, controller)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(26, ".ctor", SourceFile)))
            {
            }
        }

        //
        // Base class function implementation
        //
        protected override void ProcessData(byte[] data)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(35, "ProcessData", SourceFile)))
            {
                MemoryStream ms = new MemoryStream(data);
                XmlReader reader = XmlReader.Create(ms);

                if (reader.Read())
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(40, "ProcessData", SourceFile), "LocalIMEManager::ProcessData : processing tag {0} ", new object[] { reader.Name });

                    switch (reader.Name)
                    {
                        //
                        // Active Node for LocalIME node
                        //
                        case "LocalIMEDriverStatus":
                            {
                                // The second Read moves to the element's content, so
                                // <LocalIMEDriverStatus>Ready</LocalIMEDriverStatus> sets isActive
                                // true, while "ready" or an empty element gives false because the
                                // comparison is exact.
                                if (reader.Read())
                                {
                                    isActive = (reader.Value == "Ready");
                                    // Called after every status message, even when the value did
                                    // not change.
                                    OnStatusActiveChanged();
                                }
                            }
                            break;

                        //
                        // Response Node for LocalIME node
                        //
                        case "LocalIMERetrieveSettings":
                            {
                                // Held while the fields are written so RetrieveSettings sees a
                                // complete reply; that method holds this monitor except while
                                // inside Monitor.Wait.
                                Monitor.Enter(SettingsData);
                                try
                                {

                                // Elements are searched forward in this order, so one placed
                                // before the previous match is skipped. Enum.Parse matches names
                                // case-sensitively and throws on unknown text; the finally still
                                // releases the monitor, but no pulse is sent and a waiting caller
                                // runs to its timeout.
                                if (reader.ReadToFollowing("FeatureState"))
                                    SettingsData.FeatureState = (LocalIMEMode)(System.Enum.Parse(typeof(LocalIMEMode), reader.ReadString()));

                                // A missing element leaves that field's previous value in place.
                                if (reader.ReadToFollowing("LearnMoreURL"))
                                    SettingsData.LearnMoreURL = reader.ReadString();

                                if (reader.ReadToFollowing("IsIMEPageShown"))
                                    SettingsData.IsIMEPageShown = (IMEPageShownMode)(System.Enum.Parse(typeof(IMEPageShownMode), reader.ReadString()));

                                Monitor.Pulse(SettingsData);
                                }
                                finally
                                {
                                    Monitor.Exit(SettingsData);
                                }
                            }
                            break;

                        default:
                            // Logs the whole payload decoded as UTF-8 rather than just the tag
                            // name.
                            TraceModule<MyTraceModuleInstaller>.TraceError(new TC(73, "ProcessData", SourceFile), "LocalIMEManager::ProcessData : unknown tag {0}", new object[] { Encoding.UTF8.GetString(data) });
                            break;
                    }
                }
                ms.Close();
            }
        }

        //
        // Interface function
        //
        public bool StoreSettings(LocalIMESettings settings)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(87, "StoreSettings", SourceFile)))
            {
                LocalIMESettings newSettings = settings;

                // When inactive nothing is sent, and the false result tells the caller so.
                if (isActive)
                {
                    StringBuilder builder = new StringBuilder("<LocalIMEStoreSettings>");

                    builder.Append("<LocalIMEMode>");
                    // Only FeatureState is sent, as its enum name, the same form Enum.Parse reads
                    // back; LearnMoreURL and IsIMEPageShown are not sent.
                    builder.Append(newSettings.FeatureState.ToString());
                    builder.Append("</LocalIMEMode>");

                    builder.Append("</LocalIMEStoreSettings>");

                    TransmitData(builder.ToString());
                }
                else
                {
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(101, "StoreSettings", SourceFile), "LocalIMEManager::StoreSettings : LocalIME manager is not active");
                }
                // True means the message was handed to TransmitData, not that the peer applied it.
                return isActive;
            }
        }

        //
        // Interface function
        //
        public LocalIMESettings RetrieveSettings()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(112, "RetrieveSettings", SourceFile)))
            {
                // Returned with default values when the manager is inactive or becomes inactive
                // while waiting.
                LocalIMESettings resultSettings = new LocalIMESettings();
                int              iterCount      = 2;

                if (isActive)
                {
                    // Locked before the request is transmitted so ProcessData cannot pulse before
                    // this thread is waiting; Wait then releases the monitor and lets ProcessData
                    // in.
                    Monitor.Enter(SettingsData);

                    TransmitData("<LocalIMERetrieveSettings></LocalIMERetrieveSettings>");

                    do 
                    {
                        // lock has been released, locking thread will have to lock then message will be written to VC
                        if (Monitor.Wait(SettingsData,5000))
                        {
                            break;
                        }
                        // A timeout is treated as pipe loss: while active this clears isActive,
                        // raises the change and pulses. Trace: the first 5000 ms timeout makes the
                        // manager inactive with iterCount 1, the loop waits another 5000 ms, and
                        // unless a Ready status arrives meanwhile the result stays the default
                        // object even if a reply comes.
                        PipeStateChange(false);

                        iterCount--;

                        TraceModule<MyTraceModuleInstaller>.TraceError(new TC(129, "RetrieveSettings", SourceFile), "LocalIMEManager::RetrieveSettings : Timeout while waiting for LocalIMESettings. Attempt = {0}", new object[] { iterCount });
                    }
                    while (iterCount > 0);

                    // Checked again because PipeStateChange or Stop may have cleared isActive
                    // during the wait, and then the stored values are not returned.
                    if(isActive)
                    {
                        resultSettings = SettingsData;
                    }

                    Monitor.Exit(SettingsData);
                }

                return resultSettings;
            }
        }

        //
        // Base class function implementation
        //
        protected override void PipeStateChange(bool newActiveState)
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(154, "PipeStateChange", SourceFile)))
            {
                TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(155, "PipeStateChange", SourceFile), "New state: {0}", new object[] { newActiveState });

                // Acts only on an active-to-inactive change; because isActive is cleared first, a
                // repeated false notification does nothing.
                if (isActive && (!newActiveState))
                {
                    // Pipe has closed and the ME isn't active
                    TraceModule<MyTraceModuleInstaller>.TraceInformation(new TC(158, "PipeStateChange", SourceFile), "LocalIMEManager::PipeStateChange : We seem to have lost the pipe");

                    isActive = false;
                    OnStatusActiveChanged();

                    // Releases a caller blocked in RetrieveSettings early; it then finds isActive
                    // false and returns default settings.
                    Monitor.Enter(SettingsData);
                    Monitor.Pulse(SettingsData);
                    Monitor.Exit(SettingsData);
                }
            }
        }

        //
        // Base class function implementation
        //
        public override void Stop()
        {
            using (TraceModule<MyTraceModuleInstaller>.TraceEntryExit(new TC(174, "Stop", SourceFile)))
            {
                // No pulse is sent here, so a caller already waiting in RetrieveSettings stays
                // blocked until its waits time out.
                isActive = false;
                OnStatusActiveChanged();

                OnStopped();

                //
                // Cleanup base class resources.
                //
                base.Stop();
            }
        }
    }

    //*********************************************************************************************
    // LOCAL IME MANAGER DEFINITION END
    //*********************************************************************************************
}
