namespace Dazzle
{
    /// <summary>
    /// How ICA files are launched: by the session engine, or not at all.
    /// </summary>
    public enum ICALaunchMethod
    {
        None,
        Engine
    }
}
