namespace Dazzle.BaseClassLibrary.Utility
{
    /// <summary>
    /// How stored secrets are protected: not at all, or with the user's data-protection key.
    /// </summary>
    public enum ProtectionMode
    {
        None,
        CPAPI
    }
}
