namespace AccountConfig.GACS.CommonFlow
{
    /// <summary>Per-store add decision from HandleGacsChange.</summary>
    internal enum StoreAddAction
    {
        /// <summary>
        /// Anonymous lookup; no authentication is used for these stores.
        /// </summary>
        FetchPublicDocument, // new store or unmanaged hybrid: anonymous discovery-document lookup
        /// <summary>
        /// The existing authorization is kept as it is during enrollment.
        /// </summary>
        Enroll, // managed seamless/GACS hybrid: web flow, authorization INTACT
        /// <summary>
        /// No add is done here in either the login or the background case, because the
        /// authenticated config push handles the store.
        /// </summary>
        Skip, // self-owned TLS/WS hybrid: authenticated config push owns it (login OR silent/background)
    }

    /// <summary>Logon orchestration action selected at the GrantedOnLogin seam.</summary>
    internal enum PostLoginAction
    {
        /// <summary>
        /// Chosen at the GrantedOnLogin point; one value is picked per logon.
        /// </summary>
        FirstEnroll,
        ForceSync,
        ReplaceHandle,
    }

    /// <summary>Background-sync completion reconcile action.</summary>
    internal enum ReconcileAction
    {
        Keep, // no pending add for this srId
        Promote, // sync confirmed the url (or promise already synced): pending replaces storesFromGacsPushService
        /// <summary>
        /// Clearing alone never promotes or removes a store.
        /// </summary>
        Clear, // sync succeeded without the url: cleared, NO promote/removal on its own
        /// <summary>
        /// Chosen when the session anchor cannot prove the login has settled; the pending add stays
        /// for a later background sync.
        /// </summary>
        KeepPending, // session anchor could not prove login settled: leave pending for background convergence
        /// <summary>
        /// Only the synced mark is recorded; the roster is left untouched.
        /// </summary>
        Noop, // roster already synced / handle no longer current: mark-only, no roster mutation
    }
}
