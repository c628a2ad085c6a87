/*
 * Tracks open progress boxes and records launch error details. Box ids come from an atomic
 * counter, and open ids sit in a dictionary that is only touched under its own lock, so boxes can
 * be opened, updated and closed from any thread. Updating or closing an id that is not open prints
 * nothing. Error setters keep nothing: each writes a name and value under the transaction id to
 * the launch trace, and NotifyLaunchError also prints one console line.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dazzle.BaseClassLibrary.Shims
{
    /// <summary>
    /// The receiver's launch notifications: progress boxes (by id) and launch errors (by
    /// transaction id). Each box and error is written as a line to the console, the program's
    /// only display here; the error details that go with a launch (codes, breadcrumbs, remedies)
    /// go to the launch trace.
    /// </summary>
    public static partial class AppReceiver
    {
        /// <summary>
        /// Last id issued; Interlocked.Increment gives 1 to the first box and a distinct id to each
        /// caller, even outside the lock.
        /// </summary>
        private static int lastBoxId;
        /// <summary>
        /// Open box ids with their transaction ids; an id is added when its box opens and removed
        /// by its first close.
        /// </summary>
        private static readonly Dictionary<uint, string> openBoxes = new Dictionary<uint, string>();

        public static uint ShowProgressNotification(string message, string moreInfo, string transactionId, string iconPath, string title, int isCloudAccount)
        {
            uint id = (uint)Interlocked.Increment(ref lastBoxId);
            lock (openBoxes)
            {
                openBoxes[id] = transactionId;
            }
            // Printed after the id is registered, so an update that arrives right away already
            // finds the box open.
            Show($"[launch {id}] {title}: {message}");
            return id;
        }

        public static uint ShowLaunchBox(string resourceName, string message, string transactionId)
        {
            return ShowProgressNotification(message, string.Empty, transactionId, string.Empty, resourceName, -1);
        }

        public static void UpdateLaunchBox(uint id, uint progressCount, string message, string messageDetails, string transactionId, bool isCancelButtonEnabled)
        {
            if (IsOpen(id))
            {
                // The count shows only above zero: id 5, message "Connecting", details "step 2"
                // and count 3 print "[launch 5] Connecting: step 2 (3)"; with count 0 the " (3)"
                // is left off.
                Show($"[launch {id}] {message}: {messageDetails}" + (progressCount > 0 ? $" ({progressCount})" : string.Empty));
            }
        }

        public static void CloseProgressNotification(uint id, string transactionId)
        {
            Close(id);
        }

        public static void CloseLaunchBox(uint id, string transactionId)
        {
            Close(id);
        }

        /// <summary>
        /// Whether a progress box is open.
        /// </summary>
        public static bool IsOpen(uint id)
        {
            lock (openBoxes)
            {
                return openBoxes.ContainsKey(id);
            }
        }

        public static void NotifyLaunchError(string transactionId, string errorMessage, string resourceName, string errorTitle, string errorCode, string storeUrl)
        {
            SetError(transactionId, "Message", errorMessage);
            // The code is traced even when empty; only the console line leaves out an empty code.
            SetError(transactionId, "Code", errorCode);
            Show($"[error {transactionId}] {resourceName}: {errorTitle} {errorMessage}" + (string.IsNullOrEmpty(errorCode) ? string.Empty : $" (code {errorCode})"));
        }

        public static void SetSSPErrorMsg(string transactionId, string messageDetails, int isIgnoreEngineError)
        {
            SetError(transactionId, "SSPMessage", messageDetails);
        }

        public static void SetLaunchErrorCode(string transactionId, string errorCode, string storeUrl)
        {
            SetError(transactionId, "Code", errorCode);
        }

        public static void AddBreadCrumb(string transactionId, string breadCrumb)
        {
            SetError(transactionId, "BreadCrumb", breadCrumb);
        }

        public static void ShouldEnableFixButton(string transactionId, string isEnabled)
        {
            SetError(transactionId, "FixButton", isEnabled);
        }

        public static void SetErrorComponentNameAndErrorCodeForTheError(string transactionId, string errorComponentName, string errorCode)
        {
            SetError(transactionId, "Component", errorComponentName);
            SetError(transactionId, "ComponentCode", errorCode);
        }

        public static void SetRemedyAndRecommendationForTheError(string transactionId, string recommendation, string remedy)
        {
            SetError(transactionId, "Recommendation", recommendation);
            SetError(transactionId, "Remedy", remedy);
        }

        /// <summary>
        /// Each call writes one trace entry of transaction id, name and value; nothing is kept, so
        /// setting a name twice simply traces it twice.
        /// </summary>
        private static void SetError(string transactionId, string name, string value)
        {
            Dazzle.Logger.Tracer.Launch.Trace("{0}: {1} = {2}", transactionId, name, value);
        }

        private static void Close(uint id)
        {
            bool closed;
            lock (openBoxes)
            {
                // Remove reports whether the id was open, so only the first close of a box prints
                // "closed".
                closed = openBoxes.Remove(id);
            }
            // Printing outside the lock keeps console writes from holding up other threads' box
            // lookups.
            if (closed)
            {
                Show($"[launch {id}] closed");
            }
        }

        private static void Show(string line)
        {
            Console.WriteLine(line);
        }
    }
}
