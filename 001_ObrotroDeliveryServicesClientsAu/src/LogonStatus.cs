/*
 * Logon state, cast straight from the uint that GetLogonStatus returns.
 */
namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    public enum LogonStatus : uint
    {
        NotLoggedOn = 0,
        LogonOK = 1,
        AlreadyLoggedOn = 2,
    }
}
