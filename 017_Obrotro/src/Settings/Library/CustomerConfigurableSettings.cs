using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Obrotro.Settings.Library
{
    /// <summary>
    /// A group of on/off options that an administrator can configure (the toolbar buttons, the CSI
    /// notifications). Each option is read by name from the group's policy key
    /// SOFTWARE\Policies\Obrotro\ICA Client\&lt;groupName&gt;, machine policy before user policy; an
    /// option without a policy value takes the group's default (<c>enableoption</c>).
    /// <c>regConfigFileOptionName</c> names the group in the client's configuration files; it is
    /// logged with the values, which come from policy only.
    /// </summary>
    public class CustomerConfigurableSettings
    {
        private const string PolicyRoot = @"SOFTWARE\Policies\Obrotro\ICA Client\";

        private readonly Dictionary<string, bool> options = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public CustomerConfigurableSettings(bool enableoption, string groupName, IEnumerable<string> optionNames, string regConfigFileOptionName)
        {
            using (RegistryKey machinePolicy = Registry.LocalMachine.OpenSubKey(PolicyRoot + groupName))
            using (RegistryKey userPolicy = Registry.CurrentUser.OpenSubKey(PolicyRoot + groupName))
            {
                foreach (string optionName in optionNames)
                {
                    options[optionName] = RegistryHelper.ReadBool(machinePolicy, optionName)
                        ?? RegistryHelper.ReadBool(userPolicy, optionName)
                        ?? enableoption;
                }
            }

            Log.Information($"{groupName} options ({regConfigFileOptionName}): {string.Join(", ", options)}");
        }

        /// <summary>
        /// Gets whether the option is on; an option the group does not hold is off.
        /// </summary>
        public bool IsOptionEnabled(string optionName)
        {
            return options.TryGetValue(optionName, out bool enabled) && enabled;
        }
    }
}
