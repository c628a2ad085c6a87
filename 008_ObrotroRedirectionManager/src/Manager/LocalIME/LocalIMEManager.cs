/*
 * Exchanges local IME settings with the far end of a pipe as small XML messages. ProcessData
 * handles incoming messages: a driver status message sets isActive, and a settings reply fills
 * SettingsData and pulses its monitor. RetrieveSettings sends a request and waits on that monitor
 * until one of three things happens: the reply arrives, PipeStateChange pulses after a lost pipe,
 * or its timeouts run out. StoreSettings and RetrieveSettings send only while isActive is true,
 * which needs a status message reporting Ready first.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using Obrotro.RedirectionManager.COM;
using Obrotro.RedirectionManager.Manager.Common;

namespace Obrotro.RedirectionManager.Manager.LocalIME
{
    /// <summary>
    ///     Responsible to manage the communication with the pipe.
    /// </summary>
    public sealed class LocalIMEManager : RedirectionManagerBase, ILocalIMEManager
    {
        /// <summary>
        /// Serves both as the lock that pairs a waiting RetrieveSettings with the reply seen in
        /// ProcessData and as the object that reply fills. RetrieveSettings returns this same
        /// instance.
        /// </summary>
        private readonly LocalIMESettings SettingsData = new LocalIMESettings();

        /// <summary>
        ///     Default constructor for a LocalIMEManager.
        /// </summary>
        /// <param name="sessionUniqueId">The session ID of the session this manager is for.</param>
        /// <param name="callbacks">Callback methods for firing events.</param>
        /// <param name="parent">Parent is a Win32 window handle.</param>
        public LocalIMEManager(
            int sessionUniqueId,
            InteropCallback callbacks,
            Win32WindowHandle parent
        )
            : base(
                sessionUniqueId,
                callbacks,
                Constants.VC_CTXIME,
                parent,
                true
            )
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();
        }

        protected override void ProcessData(byte[] data)
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();

            var dataStream = new MemoryStream(data);
            var xml = XmlReader.Create(dataStream);
            // Only the first node read picks the branch, so a message must begin directly with its
            // element.
            if (xml.Read())
            {
                TraceScope.TraceInformation("LocalIMEManager::ProcessData : processing tag {0} ", xml.Name);

                switch (xml.Name)
                {
                    case "LocalIMEDriverStatus":

                        if (xml.Read()) // Get the value.
                        {
                            // Any text other than Ready marks the manager inactive. For
                            // <LocalIMEDriverStatus></LocalIMEDriverStatus>, the second Read lands
                            // on the end tag, whose Value is empty, so isActive becomes false.
                            isActive = xml.Value == "Ready";
                            OnStatusActiveChanged();
                        }

                        break;

                    case "LocalIMERetrieveSettings":

                        Monitor.Enter(SettingsData);
                        try
                        {
                        // ReadToFollowing only moves forward, so the elements are found only in
                        // this order. A missing one leaves the reader at the end, so every later
                        // lookup fails and keeps its old value.
                        if (xml.ReadToFollowing("FeatureState"))
                        {
                            // Enum.Parse throws on an unknown name; the lock is still released
                            // below.
                            SettingsData.FeatureState = (LocalIMEMode)Enum.Parse(typeof(LocalIMEMode), xml.ReadString());
                        }

                        if (xml.ReadToFollowing("LearnMoreURL"))
                        {
                            SettingsData.LearnMoreURL = xml.ReadString();
                        }

                        if (xml.ReadToFollowing("IsIMEPageShown"))
                        {
                            SettingsData.IsIMEPageShown = (IMEPageShownMode)Enum.Parse(typeof(IMEPageShownMode), xml.ReadString());
                        }

                        // Wakes the thread waiting in RetrieveSettings. If a parse above throws,
                        // this line is skipped and that thread is not woken by this reply.
                        Monitor.Pulse(SettingsData);
                        }
                        finally
                        {
                            Monitor.Exit(SettingsData);
                        }

                        break;

                    default:

                        TraceScope.TraceError("LocalIMEManager::ProcessData : unknown tag {0}", Encoding.UTF8.GetString(data));
                        break;
                }
            }

            dataStream.Close();
        }

        /// <summary>
        ///     Store the given settings.
        /// </summary>
        /// <param name="settings">The given settings.</param>
        /// <returns>True if successful.</returns>
        public bool StoreSettings(ILocalIMESettings settings)
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();
            // The cast throws InvalidCastException for any ILocalIMESettings that is not a
            // LocalIMESettings.
            var data = (LocalIMESettings)settings;

            if (isActive)
            {
                // Only FeatureState is sent, as its enum name under the tag LocalIMEMode. A value
                // named X becomes
                // <LocalIMEStoreSettings><LocalIMEMode>X</LocalIMEMode></LocalIMEStoreSettings>.
                var xmlCommand = new StringBuilder("<LocalIMEStoreSettings>");
                xmlCommand.Append("<LocalIMEMode>");
                xmlCommand.Append(data.FeatureState.ToString());
                xmlCommand.Append("</LocalIMEMode>");

                xmlCommand.Append("</LocalIMEStoreSettings>");
                TransmitData(xmlCommand.ToString());
            }
            else
            {
                TraceScope.TraceInformation("LocalIMEManager::StoreSettings : LocalIME manager is not active");
            }

            return isActive;
        }

        /// <summary>
        ///     Get the settings.
        /// </summary>
        /// <returns>The settings.</returns>
        public ILocalIMESettings RetrieveSettings()
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();
            ILocalIMESettings settings = new LocalIMESettings();
            var numRetries = 2;
            if (isActive)
            {
                // The lock is taken before sending, so a fast reply blocks in ProcessData on
                // Monitor.Enter until Wait releases the lock. It therefore cannot pulse before
                // anyone waits.
                Monitor.Enter(SettingsData);
                TransmitData("<LocalIMERetrieveSettings></LocalIMERetrieveSettings>");

                do
                {
                    // Each wait lasts up to 5000 ms. The first timeout calls
                    // PipeStateChange(false), which clears isActive, and leaves numRetries at 1
                    // for one more wait. A late reply still ends that wait, but unless a Ready
                    // status has arrived since, isActive is false and the defaults are returned
                    // after roughly 10 seconds.
                    if (Monitor.Wait(SettingsData, 5000))
                    {
                        break;
                    }

                    PipeStateChange(false);
                    numRetries--;
                    TraceScope.TraceError("LocalIMEManager::RetrieveSettings : Timeout while waiting for LocalIMESettings. Attempt = {0}", numRetries);
                }
                while (numRetries > 0);

                if (isActive)
                {
                    settings = SettingsData;
                }

                Monitor.Exit(SettingsData);
            }

            return settings;
        }

        protected override void PipeStateChange(bool newActiveState)
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();
            TraceScope.TraceInformation("New state: {0}", newActiveState);

            // Acts only on a drop from active to inactive. This method never sets isActive to
            // true.
            if (isActive && !newActiveState)
            {
                TraceScope.TraceInformation("LocalIMEManager::PipeStateChange : We seem to have lost the pipe");
                isActive = false;
                OnStatusActiveChanged();
                // Wakes a RetrieveSettings waiting on another thread so it returns without
                // finishing its wait. When called from RetrieveSettings itself, the same thread
                // re-enters the monitor it already holds.
                Monitor.Enter(SettingsData);
                Monitor.Pulse(SettingsData);
                Monitor.Exit(SettingsData);
            }
        }

        /// <summary>
        ///     Stops the LocalIMEManager.
        /// </summary>
        public override void Stop()
        {
            using var traceEntryExit = TraceScope.TraceEntryExit();
            isActive = false;
            OnStatusActiveChanged();
            OnStopped();
            base.Stop();
        }
    }
}
