/*
 * Authentication outcome, cast straight from a native call's uint result.
 */
namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    public enum AuthenticationResult : uint
    {
        Succeeded = 0,
        Failed = 1,
        Cancelled = 2,
        CredentialsRequired = 3,
    }
}
