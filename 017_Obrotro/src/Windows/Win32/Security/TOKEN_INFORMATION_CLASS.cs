namespace Windows.Win32.Security;

/// <summary>
/// The kind of token information GetTokenInformation returns (only the kind this library asks for).
/// </summary>
internal enum TOKEN_INFORMATION_CLASS
{
    TokenElevationType = 18,
}
