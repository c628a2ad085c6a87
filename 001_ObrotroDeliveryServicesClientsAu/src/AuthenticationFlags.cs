/*
 * Combinable bit flags, passed to native calls as a raw uint.
 */
using System;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    [Flags]
    public enum AuthenticationFlags : uint
    {
        None = 0,
        AllowCredentialUI = 0x1,
        Silent = 0x2,
    }
}
