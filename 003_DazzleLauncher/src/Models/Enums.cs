namespace Dazzle.Launcher.Models
{
    /// <summary>
    /// The details of possible launch status upon completetion of launch. Launcher will
    /// be tring to calculate the exact error to display proper error to customer
    /// </summary>
    public enum LaunchStatus
    {
        /// <summary>
        /// Failed is zero, so an unset status reads as failure.
        /// </summary>
        Failed = 0,
        Succeeded,
        FailedRemoveResource,
        AuthProtocolError,
        UnavailableDesktop,
        // Outcomes of opening web content (CtxBrowserHelper.LaunchWithBrowser).
        Success,
        CEBFallback,
        BrowserNotAvailable
    }

    /// <summary>
    /// Launch preference orders to prioritize launch modes.
    /// Eg. If IcaFallbackToLease is the launch preference, then code will try Ica launch first, if it fails, it will 
    /// try CL launch as fallback. Similarly you can choose any priority.
    /// </summary>
    public enum LaunchPreference
    {
        /// <summary>
        /// The first mode named is tried first; the Only values allow no fallback.
        /// </summary>
        IcaFallbackToLease,
        IcaOnly,
        LeaseFallbackToIca,
        LeaseOnly
    }
    
    /// <summary>
    /// Flag values for registry access rights and WOW64 view selection; they can be OR-ed, and Read
    /// and Execute share one value.
    /// </summary>
    public enum Reg
    {
        QueryValue = 0x0001,
        SetValue = 0x0002,
        CreateSubKey = 0x0004,
        EnumerateSubKeys = 0x0008,
        Notify = 0x0010,
        CreateLink = 0x0020,
        WOW64_32Key = 0x0200,
        WOW64_64Key = 0x0100,
        /// <summary>
        /// Combines the 32-bit and 64-bit view flags.
        /// </summary>
        WOW64_Res = 0x0300,
        Read = 0x00020019,
        Write = 0x00020006,
        Execute = 0x00020019,
        AllAccess = 0x000f003f
    }
}
