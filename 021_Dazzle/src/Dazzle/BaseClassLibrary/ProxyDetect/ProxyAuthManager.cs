namespace Dazzle.BaseClassLibrary.ProxyDetect
{
    /// <summary>
    /// Proxy sign-in: the text shown in the proxy credentials dialog.
    /// </summary>
    public static class ProxyAuthManager
    {
        public static string AuthDialogDescription { get; set; }
    }
}
