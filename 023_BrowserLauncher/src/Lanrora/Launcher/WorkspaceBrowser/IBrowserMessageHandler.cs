namespace Lanrora.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// Takes each message the Enterprise Browser sends over the channel (UTF-8 JSON).
    /// </summary>
    public interface IBrowserMessageHandler
    {
        void ProcessMessage(byte[] messageInBytes);
    }
}
