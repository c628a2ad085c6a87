/*
 * Exchanges a background-effect flag with a remote engine through the channel that
 * RedirectionManagerBase manages, using small XML messages. GetBEffectEnable sends a request, then
 * blocks on the shared BEffectSetting monitor. It wakes when ProcessData parses a RespBEffectData
 * reply, stores the flag and pulses, or on a timeout or a pipe-down pulse. SetBEffectEnable only
 * sends the new value and does not wait for a reply.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.RedirectionManager
{
    public sealed class WCManager : RedirectionManagerBase
    {
        /// <summary>
        /// This object is both the lock for the request/reply handshake and the holder of the last
        /// received flag. It starts false, so a call that never gets a reply returns false or the
        /// last stored value.
        /// </summary>
        private readonly BEffectSetting wcBEffectEnabled = new BEffectSetting();

        public WCManager(UInt32 sessionUniqueId, Controller controller) : base(sessionUniqueId, Constants.VC_CTXWC, false, controller)
        {
            using (TraceModule.TraceEntryExit())
            {
            }
        }

        public bool GetBEffectEnable()
        {
            using (TraceModule.TraceEntryExit())
            {
                System.Threading.Monitor.Enter(wcBEffectEnabled);
                // Two waits of 5000 ms each, so a silent engine blocks the caller for about ten
                // seconds before the stored value is returned.
                int attemptCount = 2;
                //Request BEffectEnable XML
                TransmitData("<ReqBEffectData></ReqBEffectData>");
                do
                {
                    // Wait releases the lock so ProcessData can enter, and returns true once
                    // pulsed. A pulse from PipeStateChange also counts, which ends the loop with
                    // the old value.
                    if (System.Threading.Monitor.Wait(wcBEffectEnabled, 5000))
                    {
                        //We got valid response
                        break;
                    }
                    else
                    {
                        // The monitor is reentrant, so the Enter inside PipeStateChange succeeds
                        // while this thread still holds the lock.
                        PipeStateChange(false);
                        attemptCount--;
                    }
                } while (attemptCount > 0);
                System.Threading.Monitor.Exit(wcBEffectEnabled);
                return wcBEffectEnabled.enabled;
            }
        }

        public void SetBEffectEnable(bool enable)
        {
            using (TraceModule.TraceEntryExit())
            {
                StringBuilder sb = new StringBuilder("<SetBEffectData>");
                sb.Append("<BEffectEnabled>");
                // bool.ToString gives "True" or "False"; lowering it yields the "true" form that
                // ProcessData compares against.
                sb.Append(enable.ToString().ToLowerInvariant());
                sb.Append("</BEffectEnabled>");
                sb.Append("</SetBEffectData>");
                Trace.WriteLine("Sending settings: " + sb.ToString());
                TransmitData(sb.ToString());
            }
        }

        class BEffectSetting
        {
            public bool enabled = false;
        }

        protected override void ProcessData(Byte[] data)
        {
            using (TraceModule.TraceEntryExit())
            {
                MemoryStream mem = new MemoryStream(data);
                XmlReader reader = XmlReader.Create(mem);
                Trace.WriteLine("Received: " + reader.ToString());

                // The first node read must be named RespBEffectData. Anything else, an XML
                // declaration included, goes to the error trace.
                if (reader.Read())
                {
                    if (reader.Name == "RespBEffectData")
                    {
                        System.Threading.Monitor.Enter(wcBEffectEnabled);
                        //We got background effect data
                        if (reader.ReadToFollowing("BEffectEnabled"))
                        {
                            // Any text other than "true", in any letter case, stores false.
                            wcBEffectEnabled.enabled = (reader.ReadString().ToLowerInvariant() == "true");
                        }
                        else
                        {
                            Trace.WriteLine("ProcessData: Failed to find BEffectEnabled flag");
                        }
                        // Pulses even when the flag is missing, so a waiting GetBEffectEnable
                        // returns the previous value instead of timing out.
                        System.Threading.Monitor.Pulse(wcBEffectEnabled);
                        System.Threading.Monitor.Exit(wcBEffectEnabled);
                    }
                    else
                    {
                        TraceModule.TraceError("WCManager::ProcessData Incorrect tag <{0}>detected", reader.Name);
                    }
                }
                else
                {
                    TraceModule.TraceError("WCManager::ProcessData Failed to read data from engine");
                }
                mem.Close();
            }
        }

        protected override void PipeStateChange(bool newActiveState)
        {
            using (TraceModule.TraceEntryExit())
            {
                TraceModule.TraceInformation("New state: {0}", newActiveState);
                // Only a pipe going inactive wakes a waiter early.
                if (!newActiveState)
                {
                    //Pulse to get immediate response
                    System.Threading.Monitor.Enter(wcBEffectEnabled);
                    System.Threading.Monitor.Pulse(wcBEffectEnabled);
                    System.Threading.Monitor.Exit(wcBEffectEnabled);
                }
            }
        }
    }
}
