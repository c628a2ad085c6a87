namespace AccountConfig.SessionRecording
{

    /// <summary>
    /// Represents a type denoting an address of an account
    /// </summary>
    public enum AccountType
    {
        /// <summary>
        /// Explicit values, so the numbers stay fixed if members are reordered.
        /// </summary>
        OnPremise = 0,
        Cloud = 1
    }

    /// <summary>
    /// Represents a type denoting a session activity
    /// </summary>
    public enum ActivityType
    {
        /// <summary>
        /// No explicit values: numbering follows declaration order, so inserting a member shifts
        /// the later ones.
        /// </summary>
        Logoff,
        StoreRemoval,
        Exit,
        ResetOrUninstall
    }

    /// <summary>
    /// Message code denoting the messages sent from CWA to SRA
    /// </summary>
    public enum CwaToSraMessages
    {
        /// <summary>
        /// Codes sent out start at 1001, replies at 2001, so the two ranges never overlap.
        /// </summary>
        StoreInformation = 1001,
        Exit = 1002
    }

    /// <summary>
    /// Message code denoting the messages sent from SRA to CWA
    /// </summary>
    public enum SraToCwaMessages
    {
        /// <summary>
        /// Codes here must stay distinct from the 1000-range codes sent the other way.
        /// </summary>
        GetStoreInformation = 2001,
        ReadyForExit = 2002,
    }
}
