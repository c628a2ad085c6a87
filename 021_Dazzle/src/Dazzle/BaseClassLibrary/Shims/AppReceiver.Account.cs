using System;
using System.Net;
using System.Text;

namespace Dazzle.BaseClassLibrary.Shims
{
    /// <summary>
    /// The receiver's store lookups that the account flows use.
    /// </summary>
    public static partial class AppReceiver
    {
        /// <summary>
        /// Email discovery: the domain of the address publishes its store as the host
        /// discoverReceiver.&lt;domain&gt;. Throws when the domain has none.
        /// </summary>
        public static string GetConfigForEmail(string email)
        {
            int at = email?.LastIndexOf('@') ?? -1;
            if (at < 0 || at == email.Length - 1)
            {
                throw new ArgumentException("not an email address: " + email);
            }
            string host = "discoverReceiver." + email.Substring(at + 1);
            Dns.GetHostEntry(host);
            return "https://" + host;
        }

        /// <summary>
        /// The gateway the store is currently reached through (value "gateway" of the store's key
        /// under Software\Obrotro\Dazzle\Sites); left empty when the store has none.
        /// </summary>
        public static void GetCurrentGatewayforStore(string configUrl, StringBuilder gateway)
        {
            using (var sites = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle\Sites"))
            {
                foreach (string name in sites?.GetSubKeyNames() ?? new string[0])
                {
                    using (var site = sites.OpenSubKey(name))
                    {
                        if (string.Equals((site?.GetValue("configUrl") as string)?.TrimEnd('/'), configUrl?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                        {
                            gateway.Append(site.GetValue("gateway") as string ?? string.Empty);
                            return;
                        }
                    }
                }
            }
        }
    }
}
