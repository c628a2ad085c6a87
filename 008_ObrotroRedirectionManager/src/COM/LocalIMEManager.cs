namespace Obrotro.RedirectionManager.COM
{
    /// <summary>
    /// Off is 0, so a default LocalIMESettingsData has IME off.
    /// </summary>
    public enum LocalIMEMode
    {
        Off,
        Buffered,
        Seamless
    }

    /// <summary>
    /// Yes is 0, so the default value means shown.
    /// </summary>
    public enum IMEPageShownMode
    {
        Yes,
        No
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
    public struct LocalIMESettingsData
    {
        public LocalIMEMode IMEMode;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string LearnMoreURL;
        public IMEPageShownMode IMEPageShownMode;
    }
}
