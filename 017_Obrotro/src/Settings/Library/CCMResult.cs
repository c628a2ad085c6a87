namespace Obrotro.Settings.Library
{
    /// <summary>
    /// Status code returned by the CCMSDK exports; every value other than Success is a failure.
    /// </summary>
    internal enum CCMResult : int
    {
        Success = 0,
    }
}
