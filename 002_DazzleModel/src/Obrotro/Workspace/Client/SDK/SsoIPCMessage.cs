namespace Obrotro.Workspace.Client.SDK
{
    /// <summary>
    /// The single sign-on message the program sends over IPC; a provider fills in its ZTNA part.
    /// </summary>
    public class SsoIPCMessage
    {
    }
}
