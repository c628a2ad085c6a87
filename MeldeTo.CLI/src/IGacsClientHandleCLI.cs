namespace MeldeTo.CLI
{
    /// <summary>
    /// A store's handle on the configuration (GACS) client; HandleString names it across processes.
    /// </summary>
    public interface IGacsClientHandleCLI
    {
        string HandleString { get; }
    }
}
