using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle.Model;
using Dazzle.Launcher.Contracts;
using Dazzle.LaunchUtils;
using Dazzle.Logger;
using Dazzle.Launcher.Models;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using LaunchUtils.Launcher;
using System.Timers;
using Microsoft.Win32;
using Timer = System.Timers.Timer;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Dazzle.Launcher
{
    /// <summary>
    /// This class handles all the telemtry launch only.
    /// </summary>
    public class TelemetryLaunch
    {
        /// <summary>
        /// Static, so one timer is shared by all instances; at most one telemetry launch can be
        /// pending per process.
        /// </summary>
        static Timer telemetryLaunchTimer = new Timer();
        /// <summary>
        /// Kept so the previous handler can be detached before a new one is attached; otherwise
        /// each scheduling would add another launch per elapse.
        /// </summary>
        static ElapsedEventHandler? telemetryTimerHandler;

        /// <summary>
        /// When the scheduled launch fired, kept until its outcome came (the session manager's
        /// telemetry event, or the launch's failure).
        /// </summary>
        static DateTime? telemetryLaunchFired;

        /// <summary>
        /// Whether a scheduled telemetry launch has not fired yet, or fired less than ten seconds
        /// ago and its outcome has not come.
        /// </summary>
        public static bool Pending => telemetryLaunchTimer.Enabled || DateTime.Now - telemetryLaunchFired < TimeSpan.FromSeconds(10);

        /// <summary>
        /// Checks whether the Telemtry launch timer is running.
        /// </summary>
        private bool IsTelemetryLaunchTimerRunning()
        {
            if (telemetryLaunchTimer.Enabled)
            {
                Tracer.ConnectionLeasing.Trace(TraceKind.Verbose, "Telemetry launch timer is running.");
            }

            return telemetryLaunchTimer.Enabled;
        }

        /// <summary>
        /// To be used to store the last successful telemetry launch time in Registry.
        /// </summary>
        public void OnSuccessfulTelemetryLaunch(object sender, EventArgs e, IProvider store)
        {
            // Stored with DateTime.ToString, in the current culture; reading it back relies on
            // DateTime.TryParse under the same culture.
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + store.ID, "LastSuccessfulTelemetryLaunchTime", DateTime.Now.ToString());
            telemetryLaunchFired = null;
        }

        /// <summary>
        /// To be used to store the last failure telemetry launch time in Registry.
        /// </summary>
        public void OnFailedTelemetryLaunch(object sender, EventArgs e, IProvider store)
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + store.ID, "LastFailedTelemetryLaunchTime", DateTime.Now.ToString());
            telemetryLaunchFired = null;
        }

        /// <summary>
        /// Delegate function to be executed when the timer elapses.
        /// </summary>
        private void OnTelemetryTimerEvent(object sender, EventArgs e, IProvider store, ILaunchMode mode, string obrotroId, Dictionary<string, string> launchArgs, IResource optResource)
        {
            // Acts only while the timer is enabled, and stops it first, so each scheduled launch
            // fires once even though System.Timers.Timer repeats by default.
            if (IsTelemetryLaunchTimerRunning())
            {
                telemetryLaunchFired = DateTime.Now;
                telemetryLaunchTimer.Stop();

                Tracer.ConnectionLeasing.Trace(TraceKind.Verbose, "Telemetry launch Triggered for resource key:{0} with correlationid:{1}.", launchArgs["CL_RESOURCEKEY"], launchArgs["CL_CORRELATIONID"]);
                // No global state or progress UI and launch id 0, since this launch runs headless.
                BaseLaunchArgs launchArgsModel = new BaseLaunchArgs(store, obrotroId, null, null, 0, optResource);
                CLLauncher launcher = LauncherFactory.GetCLLauncher();
                if (mode.LaunchViaConnectionLease(launcher, launchArgsModel, launchArgs) != LaunchResult.LaunchSuccess)
                {
                    telemetryLaunchFired = null;
                }
            }
        }

        /// <summary>
        /// Checks whether headless telemetry launch is enabled and its delay and interval are configured.
        /// </summary>
        private bool IsTelemetryLaunchFeasible(LeasePropertiesResponseModel? model)
        {
            // All three settings must hold: the feature enabled, and positive delay and interval;
            // a zero or negative value disables telemetry launches.
            if (model?.properties != null
                && model.properties.telemetryHeadlessLaunchEnabled
                && model.properties.telemetryLaunchShadowDelayMins > 0
                && model.properties.telemetryLaunchMinTimeIntervalMins > 0)
            {
                Tracer.ConnectionLeasing.Trace(TraceKind.Verbose, "Telemetry launch feasible.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the last telemetry/lease launch time from registry.
        /// </summary>
        private DateTime GetLastTelemetryOrLeaseLaunchTime(string storeId, string launchTime)
        {
            string? lastTelemetryLaunchTime = (string?)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + storeId, launchTime, null);
            // Left at default (DateTime.MinValue) when the value is missing or unparsable, so a
            // missing timestamp counts as long ago and never blocks a launch.
            DateTime lastLaunchTime = default;
            try
            {
                if (!string.IsNullOrEmpty(lastTelemetryLaunchTime) && DateTime.TryParse(lastTelemetryLaunchTime, out lastLaunchTime))
                {
                    Tracer.ConnectionLeasing.Trace(TraceKind.Verbose, "Parsing successful. Last telemetry/lease launch time: {0}", lastLaunchTime.ToString());
                }
                
            }
            catch (Exception e)
            {
                Tracer.ConnectionLeasing.Trace(TraceKind.Error, "Error in parsing last telemetry/lease launch time. {0}", e.Message);
                lastLaunchTime = DateTime.MinValue;
            }

            return lastLaunchTime;

        }

        /// <summary>
        /// Checks if we have passed the min time interval to trigger telemetry launch.
        /// </summary>
        private bool IsItTimeToTriggerTelemetryLaunch(string storeId, LeasePropertiesResponseModel model)
        {
            // Both the last telemetry trigger and the last lease launch must be older than the
            // interval. Example: interval 60, last telemetry 90 minutes ago, last lease launch 30
            // minutes ago gives no launch.
            var timeDiffSinceTriggeredTelemetryLaunch = (DateTime.Now - GetLastTelemetryOrLeaseLaunchTime(storeId, "LastTelemetryLaunchTriggeredTime")).TotalMinutes;
            var timeDiffSinceLaunchTriggeredAtLease = (DateTime.Now - GetLastTelemetryOrLeaseLaunchTime(storeId, "LastLeaseLaunchTriggeredTime")).TotalMinutes;
            if (timeDiffSinceTriggeredTelemetryLaunch > model.properties.telemetryLaunchMinTimeIntervalMins &&
                timeDiffSinceLaunchTriggeredAtLease > model.properties.telemetryLaunchMinTimeIntervalMins)
            {
                Tracer.ConnectionLeasing.Trace(TraceKind.Verbose, "Time to trigger Telemetry launch.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the telmertry launch data to json object.
        /// </summary>
        private string GetTelemetryLaunchData(LeasePropertiesResponseModel model)
        {
            if(model?.properties != null)
            {
                // Produces
                // {"telemetryData":{"telemetryHeadlessLaunchEnabled":...,"telemetryLaunchShadowDelayMins":...,"telemetryLaunchMinTimeIntervalMins":...}},
                // passed to the launch as CL_TELEMETRY_LAUNCH.
                JObject json = new JObject(
                    new JProperty("telemetryData", new JObject(
                        new JProperty("telemetryHeadlessLaunchEnabled", model.properties.telemetryHeadlessLaunchEnabled),
                            new JProperty("telemetryLaunchShadowDelayMins", model.properties.telemetryLaunchShadowDelayMins),
                            new JProperty("telemetryLaunchMinTimeIntervalMins", model.properties.telemetryLaunchMinTimeIntervalMins))));
                return JsonConvert.SerializeObject(json);
            }
            return string.Empty;
        }

        /// <summary>
        /// Set the timer for the shadow delay time and triggers the headless launch once its elapsed.
        /// </summary>
        private void SetTelemetryLaunchTimer(IProvider store, LeasePropertiesResponseModel model, ILaunchMode mode, string obrotroId, Dictionary<string, string> launchArgs, IResource optResource)
        {
            string telemetryLaunchData = GetTelemetryLaunchData(model);
            // Enabling starts the timer; the interval set next restarts the countdown from that
            // moment.
            telemetryLaunchTimer.Enabled = true;
            // Minutes to milliseconds: a delay of 5 gives 300000 ms.
            telemetryLaunchTimer.Interval = (double)(model.properties.telemetryLaunchShadowDelayMins * 60 * 1000);
            // Changes the caller's dictionary, which the handler captures and later uses for the
            // launch.
            launchArgs["CL_TELEMETRY_LAUNCH"] = telemetryLaunchData;

            Tracer.ConnectionLeasing.Trace(TraceKind.Verbose, "Set Timer with interval {0} ms for Telemetry launch.", telemetryLaunchTimer.Interval.ToString());
            if (telemetryTimerHandler != null)
            {
                telemetryLaunchTimer.Elapsed -= telemetryTimerHandler;
            }
            telemetryTimerHandler = (sender, e) => OnTelemetryTimerEvent(sender, e, store, mode, obrotroId, launchArgs, optResource);
            telemetryLaunchTimer.Elapsed += telemetryTimerHandler;
        }

        /// <summary>
        /// Checks whether the last cl sync cycle completed successfully or not.
        /// </summary>
        private bool IsClSyncCycleCompleted(IProvider store)
        {
            bool clSyncCycleCompleted = false;
            string? lastcompletedClSyncStatus = (string?)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + store.ID, "LastClSyncCycleCompletedStatus", null);
            // A missing or empty status counts as not completed; any stored value other than
            // "Failed" counts as completed.
            if (!string.IsNullOrEmpty(lastcompletedClSyncStatus) && lastcompletedClSyncStatus != "Failed")
            {
                clSyncCycleCompleted = true;
            }

            return clSyncCycleCompleted;
        }

        /// <summary>
        /// Verifies if the timer is already set and the conditions to start a headless launch and sets the timer.
        /// </summary>
        public bool DoTelemetryLaunch(IProvider store, ILaunchMode mode, string obrotroId, Dictionary<string, string> launchArgs, IResource optResource)
        {
            bool doTelemetryLaunch = false;

            // Skips scheduling while a launch is pending, so repeated calls do not restart the
            // delay.
            if (!IsTelemetryLaunchTimerRunning())
            {
                LeasePropertiesResponseModel? model = store.GetLeasePropertiesResponse(false);

                // Short-circuit order keeps model non-null and its properties present before the
                // time check reads them.
                if (IsTelemetryLaunchFeasible(model)
                    && IsItTimeToTriggerTelemetryLaunch(store.ID, model)
                    && IsClSyncCycleCompleted(store))
                {
                    SetTelemetryLaunchTimer(store, model, mode, obrotroId, launchArgs, optResource);
                    doTelemetryLaunch = true;
                }
            }

            // True only when a timer was newly set; false also when one was already running.
            return doTelemetryLaunch;
        }
    }
}
