/*
 * Holds one resource's connection-lease settings. It parses the launch preference text without
 * regard to case, and turns LeaseSupported off when the resource key is blank or the preference
 * cannot be parsed.
 */
using System;
using Dazzle.Launcher.Contracts;
using Dazzle.Launcher.Models;

namespace Dazzle.Launcher
{
    public class CLInfo : ICLInfo
    {
        public CLInfo(string resourceKey, string leasePreference, bool leaseSupported, string leaseType, double leaseVersion, string displayName)
        {
            ResourceKey = resourceKey;
            LeaseSupported = leaseSupported;
            LeaseType = leaseType;
            LeaseVersion = leaseVersion;
            DisplayName = displayName;

            // When parsing fails, preference keeps the enum's default value, so Preference is
            // still assigned and only LeaseSupported shows the failure. For example, "icaonly"
            // parses as IcaOnly, while "" or an unknown name disables the lease.
            var successful = Enum.TryParse(leasePreference, true, out LaunchPreference preference);
            Preference = preference;
            if (LeaseSupported)
            {
                // If the resourcekey is missing or preference of launch is no there, disable lease instead of assuming default option
                if (string.IsNullOrWhiteSpace(resourceKey) || successful == false)
                {
                    LeaseSupported = false;
                }
            }
        }

        public string ResourceKey { get; }

        public bool LeaseSupported { get; }

        public string LeaseType { get; }

        public double LeaseVersion { get; }

        public LaunchPreference Preference { get; }

        public string DisplayName { get; }
    }
}
