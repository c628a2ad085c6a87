namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// The views the main window can show.
    /// </summary>
    public enum View
    {
        Loading,
        Login,
        WebUIView,
        AddAccountView,
        AddAccountContainerView,
        AddAccountStatusView,
        AuthmanLiteView,
        CEBHostView,
        C2PView
    }
}
