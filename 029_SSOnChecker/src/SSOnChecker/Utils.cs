using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Xml;

namespace SSOnChecker
{
    /// <summary>Helpers for the checks</summary>
    public static class Utils
    {
        /// <summary>URL zone of the local intranet</summary>
        public const int URLZONE_INTRANET = 1;

        /// <summary>The zones' settings, one subkey per zone number</summary>
        public const string ZonesRegistryKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones";

        /// <summary>URL action "User Authentication: Logon"</summary>
        public const string URLACTION_CREDENTIALS_USE = "1A00";

        /// <summary>Logon with the current user's name and password</summary>
        public const int URLPOLICY_CREDENTIALS_SILENT_LOGON_OK = 0x00000;

        /// <summary>Logon with the current user's name and password only in the intranet zone (the default)</summary>
        public const int URLPOLICY_CREDENTIALS_CONDITIONAL_PROMPT = 0x20000;

        /// <summary>
        /// Gets whether integrated Windows authentication sends the logged-on user's credentials to the URL:
        /// the logon policy of the URL's zone (user setting first, then machine setting) allows silent logon.
        /// </summary>
        /// <param name="url">a store URL</param>
        /// <returns>true if the credentials are sent without a prompt</returns>
        public static bool IsIwaEnabled(Uri url)
        {
            int zone;
            using (InternetSecurityManager ism = new InternetSecurityManager())
            {
                zone = ism.getZoneFromUrl(url.AbsoluteUri);
            }

            string zoneKey = ZonesRegistryKey + @"\" + zone;
            int policy = Dependencies.Registry.GetValueOrDefault64(RegistryHive.CurrentUser, zoneKey, URLACTION_CREDENTIALS_USE, -1);
            if (policy == -1)
            {
                policy = Dependencies.Registry.GetValueOrDefault64(RegistryHive.LocalMachine, zoneKey, URLACTION_CREDENTIALS_USE, URLPOLICY_CREDENTIALS_CONDITIONAL_PROMPT);
            }

            return policy == URLPOLICY_CREDENTIALS_SILENT_LOGON_OK
                || (policy == URLPOLICY_CREDENTIALS_CONDITIONAL_PROMPT && zone == URLZONE_INTRANET);
        }

        /// <summary>Reads the text of each node an XPath selects</summary>
        /// <param name="xml">an XML document</param>
        /// <param name="xpath">the XPath of the nodes</param>
        /// <returns>the nodes' text, in document order</returns>
        public static List<String> GetNodesFromXml(string xml, string xpath)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            List<String> values = new List<String>();
            foreach (XmlNode node in doc.SelectNodes(xpath))
            {
                values.Add(node.InnerText.Trim());
            }
            return values;
        }
    }
}
