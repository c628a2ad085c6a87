/*
 * Tracks the progress notification boxes shown while an app launches and passes their updates,
 * errors and closing on to AppReceiver. Each instance owns at most one box id, nonzero while
 * shown. Show or ShowLaunchBox registers that id in two static maps, one to the instance and one
 * to its transaction id, and the static methods use those maps to find a box from its id or
 * transaction. HideNow, CloseLaunchBox, NotifyLaunchError and the delayed hide remove the entries
 * again, while a third map from transaction id to title is filled by Show and drained by
 * GetResourceName. AppReceiver exceptions are logged through Tracer and never rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dazzle.LaunchUtils.CCM;

using Dazzle.BaseClassLibrary.ConnectionLease;

using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.Install;
using Dazzle.Logger;
using Dazzle.Resources;

namespace Dazzle.Launcher
{
    /// <summary>
    /// Disposing an instance does not close its box at once; it starts the delayed hide, so a using
    /// block keeps the box up for Delay after the block ends.
    /// </summary>
    public class LaunchProgressUI:IDisposable
    {
        /// <summary>
        /// Filled by the constructor only when exactly one installed app matches; otherwise it
        /// stays null and Show formats the more-info text with an empty name.
        /// </summary>
        private string displayName;
        private string displayIcon;
        /// <summary>
        /// Zero means no box is shown; it is set from AppReceiver's return value and reset to zero
        /// whenever the box is hidden or closed here.
        /// </summary>
        public uint launchBoxId;
        /// <summary>
        /// Maps a shown box id to the instance that owns it, so static callers such as Cancel and
        /// HideAll can reach that instance.
        /// </summary>
        private static Dictionary<uint, LaunchProgressUI> launchUIMap = new Dictionary<uint, LaunchProgressUI>();
        /// <summary>
        /// Maps a box id to the transaction id passed when the box was shown; AppReceiver update,
        /// error and close calls need that transaction id.
        /// </summary>
        private static Dictionary<uint, string> LaunchUITransactionIdMap = new Dictionary<uint, string>();
        /// <summary>
        /// Maps a transaction id to the title given to Show; it is filled only when
        /// Config.StopSpinnerPostLaunchComplete is set and each entry is read once by
        /// GetResourceName.
        /// </summary>
        public static Dictionary<string,string> LaunchUIResourceMap = new Dictionary<string, string>();
        /// <summary>
        /// Time the delayed hide waits before closing the box; values under one second make the
        /// hide immediate.
        /// </summary>
        public TimeSpan Delay { get; set; }

        /// <summary>
        /// Once set, later calls to Show and ShowLaunchBox create no box and just return the
        /// current id.
        /// </summary>
        public bool Cancelled { get; set; }

        /// <summary>
        /// Looks the app up among installed apps; Count() and First() each run the Where filter, so
        /// two or more matches leave the display name unset just as zero matches do.
        /// </summary>
        public LaunchProgressUI(string obrotroId)
        {
            Delay = TimeSpan.FromSeconds(1.5);
            
            var apps = Install.Env.Installer.InstalledApps.Where(app => app.ObrotroId == obrotroId);
            if (apps.Count() == 1)
            {
                var app = apps.First();
                // Falls back to CTX_DisplayName when DisplayName is null, empty or whitespace.
                displayName = (string.IsNullOrWhiteSpace(app.DisplayName) ? app.CTX_DisplayName : app.DisplayName);
                displayIcon = app.DisplayIcon;
            }
        }

        /// <summary>
        /// Locks launchUIMap, then the transaction map, then the resource map, the same order the
        /// other methods use for the locks they share.
        /// </summary>
        public uint Show(string transactionId = "", string iconPath = "", string title = "", bool? isCloudAccount = null)
        {
            lock (launchUIMap)
            {
                lock (LaunchUITransactionIdMap)
                {
                    lock (LaunchUIResourceMap)
                    {
                        // Makes Show idempotent: a second call on an instance that already has a
                        // box returns the existing id without asking AppReceiver again.
                        if (launchBoxId == 0 && !Cancelled)
                        {
                            try
                            {
                                // The nullable flag is passed as an int: null becomes -1, true 1
                                // and false 0.
                                launchBoxId = AppReceiver.ShowProgressNotification(CommonResource.LaunchProgressUI_Show_Contacting_store, string.Format(CommonResource.LaunchBoxMoreInfo, displayName), transactionId, iconPath, title, isCloudAccount.HasValue ? (isCloudAccount.Value ? 1 : 0) : -1);
                            }
                            catch (Exception e)
                            {
                                Tracer.Launch.Error(e, "AppReceiver.ShowLaunchBox exception");
                            }
                            // A zero id, from a failed call or an exception, registers nothing, so
                            // later static calls with that id find no entry and do nothing.
                            if (launchBoxId != 0)
                            {

                                launchUIMap[launchBoxId] = this;
                                LaunchUITransactionIdMap[launchBoxId] = transactionId;
                                Tracer.PersistentICA.Trace($"Inside LaunchProgressUI.Show() launchBoxId:{launchBoxId}, transactionId:{transactionId}");

                                if (Config.StopSpinnerPostLaunchComplete)
                                {
                                    LaunchUIResourceMap[transactionId] = title;
                                }
                            }
                        }
                    }
                }
            }
            return launchBoxId;
        }

        /// <summary>
        /// Returns zero if no box was shown; the new instance is then held by nothing but the map,
        /// and only when the id is nonzero.
        /// </summary>
        public static uint CreateAndShow(string obrotroId, string transactionId = "", string iconPath = "", string title = "", bool? isCloudAccount = null)
        {
            var lui = new LaunchProgressUI(obrotroId);
            return lui.Show(transactionId, iconPath, title,isCloudAccount);
        }

        /// <summary>
        /// Works like Show but opens the box through AppReceiver.ShowLaunchBox by resource name and
        /// never records a title in the resource map.
        /// </summary>
        public uint ShowLaunchBox(string resourceName, string transactionId)
        {
            lock (launchUIMap)
            {
                lock (LaunchUITransactionIdMap)
                {
                    if (launchBoxId == 0 && !Cancelled)
                    {
                        try
                        {
                            launchBoxId = AppReceiver.ShowLaunchBox(resourceName, CommonResource.LaunchProgressUI_Show_Contacting_store, transactionId);
                        }
                        catch (Exception e)
                        {
                            Tracer.Launch.Error(e, "AppReceiver.ShowLaunchBox exception");
                        }
                        if (launchBoxId != 0)
                        {
                            launchUIMap[launchBoxId] = this;
                            LaunchUITransactionIdMap[launchBoxId] = transactionId;

                            Tracer.PersistentICA.Trace($"Inside LaunchProgressUI.ShowLaunchBox() launchBoxId:{launchBoxId}, transactionId:{transactionId}");
                        }
                    }
                }
            }
            return launchBoxId;
        }

        /// <summary>
        /// Don't call Update() until Show() has been called and returned a nonzero value as 'id'.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="message"></param>
        /// <param name="messageDetails"></param>
        public static void UpdateLaunchBox(uint id, string message, uint progressCount, string messageDetails = "", bool isCancelButtonEnabled = true)
        {
            lock (launchUIMap)
            {
                lock (LaunchUITransactionIdMap)
                {
                    // Both maps must hold the id; an id that was never registered or has already
                    // been hidden or closed is ignored.
                    if (launchUIMap.ContainsKey(id) && LaunchUITransactionIdMap.ContainsKey(id))
                    {
                        try
                        {
                            // An empty detail string is replaced by the default connection lease
                            // text; a null one is passed through as is.
                            AppReceiver.UpdateLaunchBox(id, progressCount, message, (messageDetails != string.Empty) ? messageDetails : CommonResource.LaunchProgressUI_ConnectionLeaseResolution
                                , LaunchUITransactionIdMap[id], isCancelButtonEnabled);
                        }
                        catch (Exception e)
                        {
                            Tracer.Launch.Error(e, "AppReceiver.UpdateLaunchBox exception");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the error text for the transaction behind the given box id, under the same
        /// registration check and default detail text as UpdateLaunchBox.
        /// </summary>
        public static void SetSSPErrorMsg(uint id, string messageDetails = "", int isIgnoreEngineError = 0)
        {
            lock (launchUIMap)
            {
                lock (LaunchUITransactionIdMap)
                {
                    if (launchUIMap.ContainsKey(id) && LaunchUITransactionIdMap.ContainsKey(id))
                    {
                        try
                        {
                            AppReceiver.SetSSPErrorMsg(LaunchUITransactionIdMap[id], (messageDetails != string.Empty) ? messageDetails : CommonResource.LaunchProgressUI_ConnectionLeaseResolution , isIgnoreEngineError);
                        }
                        catch (Exception e)
                        {
                            Tracer.Launch.Error(e, "AppReceiver.UpdateLaunchBox exception");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Read-and-remove: the first call for a transaction id returns its stored title and
        /// deletes it, and later calls return an empty string.
        /// </summary>
        internal static string GetResourceName(string transactionID)
        {
            string resourceName = string.Empty;
            using (Tracer.UI.Block("LaunchProgressUI GetResourceName"))
            {
                lock (LaunchUIResourceMap)
                {
                    if (LaunchUIResourceMap.ContainsKey(transactionID))
                    {
                        resourceName = LaunchUIResourceMap[transactionID];
                        LaunchUIResourceMap.Remove(transactionID);
                        Tracer.UI.Trace("Resource Name: {0}", resourceName);
                    }
                }
            }
            return resourceName;
        }
        /// <summary>
        /// Closes the box through AppReceiver and always clears both map entries and the id, even
        /// when the close call throws, so the instance can show a new box.
        /// </summary>
        public void HideNow()
        {
            lock (launchUIMap)
            {
                if (launchBoxId != 0)
                {
                    lock (LaunchUITransactionIdMap)
                    {
                        try
                        {
                            // Passes an empty transaction id if the entry is already gone.
                            AppReceiver.CloseProgressNotification(launchBoxId, LaunchUITransactionIdMap.ContainsKey(launchBoxId) ? LaunchUITransactionIdMap[launchBoxId] : string.Empty);

                        }
                        catch (Exception e)
                        {
                            Tracer.Launch.Error(e, "AppReceiverDLL.CloseLaunchBox exception");
                        }
                        launchUIMap.Remove(launchBoxId);
                        LaunchUITransactionIdMap.Remove(launchBoxId);
                        launchBoxId = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Reports the error to AppReceiver first, then drops the first box registered under this
        /// transaction id.
        /// </summary>
        public static void NotifyLaunchError(string transactionId, String errorMessage, String resourceName, string errorTitle = "", string errorCode = "", string storeUrl = "")
        {
            lock (launchUIMap)
            {
                lock (LaunchUITransactionIdMap)
                {
                    try
                    {
                        AppReceiver.NotifyLaunchError(transactionId, errorMessage, resourceName, errorTitle, errorCode, storeUrl);
                        // First finds the box by transaction id rather than by box id; if no entry
                        // matches it throws, the error is logged and the maps stay as they were.
                        var key = LaunchUITransactionIdMap.First(x => x.Value.Equals(transactionId)).Key;
                        LaunchUITransactionIdMap.Remove(key);
                        launchUIMap.Remove(key);
                    }
                    catch (Exception e)
                    {
                        Tracer.Launch.Error(e, "AppReceiver.NotifyLaunchError exception");
                    }
                }
            }
        }
        /// <summary>
        /// This and the next four methods only forward to AppReceiver by transaction id, take no
        /// locks and touch no map.
        /// </summary>
        public static void SetLaunchErrorCode(string transactionId, String errorCode, string storeUrl = "")
        {
            try
            {
                AppReceiver.SetLaunchErrorCode(transactionId, errorCode, storeUrl);
            }
            catch (Exception e)
            {
                Tracer.Launch.Error(e, "AppReceiver.SetLaunchErrorCode exception");
            }
        }
        public static void AddBreadCrumb(string transactionId, String breadCrumb)
        {
            try
            {
                AppReceiver.AddBreadCrumb(transactionId, breadCrumb);
            }
            catch (Exception e)
            {
                Tracer.Launch.Error(e, "AppReceiver.AddBreadCrumb exception");
            }
        }
        public static void ShouldEnableFixButton(string transactionId, String isEnabled)
        {
            try
            {
                AppReceiver.ShouldEnableFixButton(transactionId, isEnabled);
            }
            catch (Exception e)
            {
                Tracer.Launch.Error(e, "AppReceiver.ShouldEnableFixButton exception");
            }
        }
        public static void SetErrorComponentNameAndErrorCodeForTheError(string transactionId, String errorComponentName, String errorCode)
        {
            try
            {
                AppReceiver.SetErrorComponentNameAndErrorCodeForTheError(transactionId, errorComponentName, errorCode);
            }
            catch (Exception e)
            {
                Tracer.Launch.Error(e, "AppReceiver.SetErrorComponentNameAndErrorCodeForTheError exception");
            }
        }
        public static void SetRemedyAndRecommendationForTheError(string transactionId, String recommendation, String remedy)
        {
            try
            {
                AppReceiver.SetRemedyAndRecommendationForTheError(transactionId, recommendation, remedy);
            }
            catch (Exception e)
            {
                Tracer.Launch.Error(e, "AppReceiver.SetRemedyAndRecommendationForTheError exception");
            }
        }
        /// <summary>
        /// Asks AppReceiver to close the given box, then removes the first map entry whose
        /// transaction id matches, whatever id was passed.
        /// </summary>
        public static void CloseLaunchBox(uint id, string transactionId)
        {
            lock (launchUIMap)
            {
                lock (LaunchUITransactionIdMap)
                {
                    try
                    {
                        AppReceiver.CloseLaunchBox(id, transactionId);
                        var key= LaunchUITransactionIdMap.First(x => x.Value.Equals(transactionId)).Key;
                        LaunchUITransactionIdMap.Remove(key);
                        launchUIMap.Remove(key);
                    }
                    catch (Exception e)
                    {
                        Tracer.Launch.Error(e, "AppReceiver.NotifyLaunchComplete exception");
                    }
                }
            }
        }

        /// <summary>
        /// Ignores ids that are not registered; C# locks are reentrant, so HideNow can take
        /// launchUIMap again while this method holds it.
        /// </summary>
        public static void Cancel(uint launchBoxId, bool userClick = true)
        {
            lock (launchUIMap)
            {
                if (launchUIMap.ContainsKey(launchBoxId))
                {
                    var progressUI = launchUIMap[launchBoxId];
                    progressUI.Cancelled = true;
                    // Cancelled is set before hiding so later Show calls on the same instance do
                    // not reopen the box.
                    progressUI.HideNow();

                    // Only a user-initiated cancel ends the connection lease session, and only
                    // when ProgressUIHandler knows this box id.
                    if (userClick && ProgressUIHandler.Contains(launchBoxId))
                    {
                        long clSessionId = ProgressUIHandler.GetCLSessionId(launchBoxId);
                        Tracer.UI.Trace("Terminating Connection Lease Session for CLSession id - " + clSessionId.ToString());
                        CCM.TerminateCLLaunch(clSessionId);
                    }

                }
            }
        }

        /// <summary>
        /// Hides every registered box in turn.
        /// </summary>
        public static void HideAll()
        {
            using (Tracer.UI.Block("LaunchProgressUI HideAll"))
            {
                lock (launchUIMap)
                {
                    // HideNow removes entries from launchUIMap, so the loop walks a copy of the
                    // values; changing a Dictionary while enumerating it would throw.
                    foreach (var progressUI in new List<LaunchProgressUI>(launchUIMap.Values))
                    {
                        progressUI.HideNow();
                    }
                }
            }
        }

        /// <summary>
        /// With the default 1.5-second Delay, TotalSeconds is 1.5, which is not below 1, so the box
        /// stays open and a background task closes it later.
        /// </summary>
        private void HideDelayed()
        {
            // Below one second the box is closed right away, which sets launchBoxId to zero and so
            // skips the background branch.
            if (Delay.TotalSeconds < 1)
            {
                HideNow();
            }

            if (launchBoxId != 0)
            {
                Utils.FireAndForget(() =>
                {
                    // Sleeps on a background thread, so Dispose returns at once.
                    System.Threading.Thread.Sleep(Delay);

                    try
                    {
                        // Haven't received clean-up call from SB hence assume session terminated.
                        // Perform clean-up here.
                        AppReceiver.CloseProgressNotification(launchBoxId, "");

                        lock (launchUIMap)
                        {
                            lock (launchUIMap)
                            {
                                lock (LaunchUITransactionIdMap)
                                {
                                    AppReceiver.CloseProgressNotification(launchBoxId, LaunchUITransactionIdMap.ContainsKey(launchBoxId) ? LaunchUITransactionIdMap[launchBoxId] : string.Empty);
                                    launchUIMap.Remove(launchBoxId);
                                    LaunchUITransactionIdMap.Remove(launchBoxId);

                                    launchBoxId = 0;
                                }
                            }
                        }

                        launchBoxId = 0;
                    }
                    catch (Exception e)
                    {
                        Tracer.Launch.Error(e, "AppReceiver.CloseLaunchBox exception");
                    }

                });
            }
        }

        /// <summary>
        /// Closes the box through the delayed path, so with the default Delay the box stays visible
        /// for 1.5 seconds after disposal.
        /// </summary>
        public void Dispose()
        {
            HideDelayed();
        }
    }
}
