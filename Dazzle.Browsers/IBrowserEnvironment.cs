namespace Dazzle.Browsers
{
    /// <summary>
    /// The engine environment that the program's browsers share.
    /// </summary>
    public interface IBrowserEnvironment
    {
        string UserDataFolder { get; }
    }
}
