/*
 * Holds a log server URL, a StaTicket and a gateway URL. Null is a null reference, and Empty sets
 * all three to empty strings.
 */
namespace Dazzle.Model
{
    public class LogServerInfo
    {
        public static readonly LogServerInfo Null   = null;
        public static readonly LogServerInfo Empty  = new LogServerInfo() { LogServerUrl = string.Empty,   StaTicket = string.Empty,     GatewayUrl = string.Empty};

        public string LogServerUrl { get; set; }

        public string StaTicket { get; set; }

        public string GatewayUrl { get; set; }
    }
}
