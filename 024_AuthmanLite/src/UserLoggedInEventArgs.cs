using System;

namespace AuthmanLite
{
    /// <summary>
    /// Event args for UserLoggedIn event
    /// </summary>
    public class UserLoggedInEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the Store Url
        /// </summary>
        public string StoreUrl { get; }

        /// <summary>
        /// Whether or not WebLogoffCompleted event should be triggered in addition to UserLoggedOut event (when user is logged in a new store, but there's a session in another store).
        /// </summary>
        public bool InvokedOnWebLogOffCompleted { get; set; }

        /// <summary>
        /// Initializes new <see cref="UserLoggedInEventArgs"/>
        /// </summary>
        public UserLoggedInEventArgs(string storeUrl, bool invokedOnWebLogOffCompleted = false)
        {
            // StoreUrl is get-only, so it is fixed here; the value is stored as passed, with no
            // null or format check.
            StoreUrl = storeUrl;
            // Defaults to false, so only callers that pass true ask for the extra web sign-off
            // notice; the setter lets handlers change it later.
            InvokedOnWebLogOffCompleted = invokedOnWebLogOffCompleted;
        }
    }
}
