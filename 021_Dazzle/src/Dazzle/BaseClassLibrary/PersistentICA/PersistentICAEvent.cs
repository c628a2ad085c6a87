namespace Dazzle.BaseClassLibrary.PersistentICA
{
    /// <summary>
    /// Whether an ICA session of a persistent launch is still persisting.
    /// </summary>
    public enum PersistentICAEvent
    {
        PersistentICA_Persisting,
        PersistentICA_NotPersisting
    }
}
