namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// How the sign-in page was closed.
    /// </summary>
    public enum LoginPageAction
    {
        None,
        SUCCESS,
        LoginComplete,
        ExitLoginWhenComplete
    }
}
