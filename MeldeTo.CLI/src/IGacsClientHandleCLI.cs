namespace MeldeTo.CLI
{
    /// <summary>
    /// A store's handle on the configuration (GACS) client.
    /// </summary>
    public interface IGacsClientHandleCLI
    {
    }
}
