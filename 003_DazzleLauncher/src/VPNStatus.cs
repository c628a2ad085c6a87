/*
 * Names numeric status codes for VPN and network outcomes. Each member has an explicit value with
 * gaps, such as 119 to 128, so a raw code maps by exact number and an unlisted number still casts
 * but matches no name.
 */
namespace Dazzle.Launcher
{
    public enum VPNStatus
    {
        /// <summary>
        /// Zero is success and is also the default value of an unset VPNStatus.
        /// </summary>
        AR_STATUS_SUCCESS = 0,
        AR_STATUS_VPN_STARTED = 112,
        AR_STATUS_VPN_CONNECTED = 113,
        AR_STATUS_VPN_DISCONNECTED = 114,
        AR_STATUS_VPN_ERROR = 115,
        AR_STATUS_VPN_NOT_CONFIGURED = 116,
        AR_STATUS_VPN_NO_CREDENTIALS = 117,
        AR_STATUS_VPN_LAUNCHED = 118,
        AR_STATUS_VPN_EXITED = 119,
        AR_STATUS_NETWORK_ALIVE = 128,
        AR_STATUS_NETWORK_DEAD = 129,
        AR_STATUS_VPN_ALREADY_CONNECTED = 130,
        AR_STATUS_VPN_ERROR_INVALID_INPUT = 131,
        AR_STATUS_VPN_ERROR_NOT_INSTALLED = 132,
        AR_STATUS_VPN_ERROR_NOT_LAUNCHED = 133,
        AR_STATUS_VPN_ERROR_PORT_NOT_DETECTED = 134,
        AR_STATUS_VPN_ERROR_LOGIN_FAILED = 135,
        AR_STATUS_VPN_ERROR_LOGIN_REPLY_INVALID = 136,
        AR_STATUS_VPN_ERROR_MEMORY_ERROR = 137,
        AR_STATUS_VPN_ERROR_PROXY_AUTH_FAILED = 144,
        AR_STATUS_VPN_ERROR_CREDENTIALS_INVALID = 145,
        AR_STATUS_VPN_ERROR_UNKNOWN = 146,
        AR_STATUS_VPN_CLIENTLESS_SUCCESS = 147,
        AR_STATUS_VPN_CLIENTLESS_ERROR = 148,
    }
}
