/*
 * Credential window state, cast from the uint the status callback delivers.
 */
namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    public enum WindowStatus : uint
    {
        Closed = 0,
        Open = 1,
    }
}
