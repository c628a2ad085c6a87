using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace DesktopLockConfigHelper
{
    /// <summary>
    /// Decides whether the desktop lock mode applies to a user by combining machine policy, user
    /// policy and whether the user is an administrator. Every registry read swallows its own
    /// errors, so a missing or unreadable value counts as not set rather than failing the whole
    /// decision.
    /// </summary>
    public class DesktopLockConfigHelper
    {
        /// <summary>
        /// Policy key path, read from both the machine and the user hive.
        /// </summary>
        private const string SettingsCategoryPolicy = @"Software\Policies\Obrotro";
        /// <summary>
        /// Key path holding the FSOMode value, read from the machine hive only when the machine
        /// policy value is not enabled.
        /// </summary>
        private const string DesktopLockRegistryPath = @"Software\Obrotro\XenDesktop";
        private const string AllowDesktopLockKey = "AllowDesktopLockOnMachine";
        private const string FsoModeKey = "FSOMode";

        /// <summary>
        /// Per-user policy value, read from the user's policy key irrespective of the overall setting of the 'Allow enable of Desktop lock on machine' policy key.
        /// </summary>
        private const string EnableDesktopLockForUser = "EnableDesktopLockForUser";

        /// <summary>
        /// Machine policy value holding a common setting for standard users, irrespective of the setting of the 'Allow enable of Desktop lock on machine' policy key.
        /// </summary>
        private const string EnableDesktopLockForAllStandardUsers = "EnableDesktopLockForAllStandardUsers";

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool ImpersonateLoggedOnUser(IntPtr hToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool RevertToSelf();

        /// <summary>
        /// Opens the user hive of the user the current thread is impersonating, so it must be
        /// called after ImpersonateLoggedOnUser to reach that user's hive instead of the process
        /// user's.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint RegOpenCurrentUser(
            uint samDesired,
            out IntPtr resultKey);

        /// <summary>
        /// Returns true only if the machine allows desktop lock and either the user policy value is
        /// true, or the user policy value is absent, the machine standard-user value is true and
        /// the user is not an administrator. A token of zero means the process user is checked.
        /// desktopLockInfo always gets a comma-separated list of key:value pairs of each step
        /// reached, for example "isDesktopLockAllowedOnMachine:True,isStandardUser:False", plus an
        /// Exception entry if a step threw.
        /// </summary>
        public bool IsDesktopLockEnabled(out string desktopLockInfo, nint loggedInUserToken = 0)
        {
            var isDesktopLockEnabled = false;
            var flowInfoMap = new Dictionary<string, string>();

            try
            {
                var isDesktopLockConfigured = IsDesktopLockConfigured();
                flowInfoMap["isDesktopLockAllowedOnMachine"] = isDesktopLockConfigured.ToString();

                var isDesktopLockEnabledInHklmGpo = IsDesktopLockEnabledInHklmGpo();
                // A missing machine value is logged as an empty value after the colon, not as
                // False.
                flowInfoMap["isDesktopLockEnabledForAllStandardUsers"] = isDesktopLockEnabledInHklmGpo?.ToString() ?? null;

                // With a token the user hive is reached through impersonation, because
                // Registry.CurrentUser would point at the process user's hive.
                bool? isDesktopLockEnabledInHkcuGpo = loggedInUserToken == 0 ? IsDesktopLockEnabledInHkcuGpo(): IsDesktopLockEnabledInHkcuGpoUsingToken(loggedInUserToken);
                flowInfoMap["isDesktopLockEnabledForCurrentUser"] = isDesktopLockEnabledInHkcuGpo?.ToString() ?? null;

                // Evaluated on every call even when the user policy value already decides the
                // result, so it is always present in desktopLockInfo.
                var isStandardUser = !IsUserAdmin(loggedInUserToken);
                flowInfoMap["isStandardUser"] = isStandardUser.ToString();

                // The machine allow check gates everything: with it off, neither policy value can
                // turn desktop lock on.
                if (!isDesktopLockConfigured)
                {
                    isDesktopLockEnabled = false;
                }
                else if (isDesktopLockEnabledInHkcuGpo != null)
                {
                    isDesktopLockEnabled = (bool)isDesktopLockEnabledInHkcuGpo;
                }
                else if (isDesktopLockEnabledInHklmGpo != null && isStandardUser)
                {
                    isDesktopLockEnabled = (bool)isDesktopLockEnabledInHklmGpo;
                }

                flowInfoMap["isDesktopLockEnabled"] = isDesktopLockEnabled.ToString();
            }
            catch (Exception exception)
            {
                // On an exception the result keeps whatever isDesktopLockEnabled held when it was
                // thrown, which is false unless it was thrown after the decision.
                flowInfoMap["Exception"] = exception.ToString();
            }

            desktopLockInfo = string.Join(",", flowInfoMap.Select(kvp => kvp.Key + ":" + kvp.Value));
            return isDesktopLockEnabled;
        }

        /// <summary>
        /// Checks the 'Allow enable of Desktop lock on machine' policy value and, if that is not enabled, the legacy 'FSOMode' value in the Local Machine registry.
        /// </summary>
        public bool IsDesktopLockConfigured()
        {
            // The two sources are OR-ed, so either the policy value or the FSOMode value alone is
            // enough to allow desktop lock.
            var isMachinePolicyEnabled = false;
            var isMachineFsoModeLegacyKeyEnabled = false;

            try
            {
                using (var policyKey = Registry.LocalMachine.OpenSubKey(SettingsCategoryPolicy))
                {
                    if (policyKey != null)
                    {
                        var value = policyKey.GetValue(AllowDesktopLockKey);
                        policyKey.Close();
                        // Convert.ToBoolean treats any nonzero DWORD as true and accepts the
                        // strings "True" or "False"; other strings throw and land in the empty
                        // catch, leaving the value false.
                        isMachinePolicyEnabled = value != null && Convert.ToBoolean(value);
                    }
                }

                // The FSOMode value is read only as a fallback when the policy value is missing or
                // false.
                if (!isMachinePolicyEnabled)
                {
                    using (var machineLockKey = Registry.LocalMachine.OpenSubKey(DesktopLockRegistryPath))
                    {
                        if (machineLockKey != null)
                        {
                            var value = machineLockKey.GetValue(FsoModeKey);
                            machineLockKey.Close();
                            isMachineFsoModeLegacyKeyEnabled = value != null && Convert.ToBoolean(value);
                        }
                    }
                }
            }
            catch (Exception)
            { }

            return isMachineFsoModeLegacyKeyEnabled || isMachinePolicyEnabled;
        }

        /// <summary>
        /// Returns the common value for standard users from the machine policy key, irrespective of the setting of the 'Allow enable of Desktop lock on machine' policy key.
        /// </summary>
        private bool? IsDesktopLockEnabledInHklmGpo()
        {
            // Null means the value or key is missing, or could not be converted, which lets the
            // caller tell "not set" apart from an explicit false.
            bool? isDesktopLockEnabled = null;

            try
            {
                using (var policyKey = Registry.LocalMachine.OpenSubKey(SettingsCategoryPolicy))
                {
                    if (policyKey != null)
                    {
                        var value = policyKey.GetValue(EnableDesktopLockForAllStandardUsers);
                        if (value != null)
                        {
                            isDesktopLockEnabled = Convert.ToBoolean(value);
                        }

                        policyKey.Close();
                    }
                }
            }
            catch (Exception)
            { }

            return isDesktopLockEnabled;
        }

        /// <summary>
        /// Returns the per-user value from the policy key of the user the given token belongs to, irrespective of the setting of the 'Allow enable of Desktop lock on machine' policy key.
        /// </summary>
        private bool? IsDesktopLockEnabledInHkcuGpoUsingToken(IntPtr loggedInUserToken)
        {
            // Null means not set, unreadable or unconvertible; the caller then falls back to the
            // machine value.
            bool? isDesktopLockEnabled = null;
            bool impersonationSuccess = false;
            RegistryKey hkcuHive = null;
            try
            {
                impersonationSuccess = ImpersonateLoggedOnUser(loggedInUserToken);

                // 0x0001 is KEY_QUERY_VALUE, enough to read values but not to write them.
                RegOpenCurrentUser(
                    0x0001,             // KEY_QUERY_VALUE
                    out IntPtr regUserHive);

                // The safe handle owns the native hive handle and closes it when disposed,
                // including when a later step throws.
                using (var regSafeUserHive = new Microsoft.Win32.SafeHandles.SafeRegistryHandle(regUserHive, true))
                {
                    hkcuHive = RegistryKey.FromHandle(regSafeUserHive);
                    // hkcuHive is reassigned to the policy subkey so that the finally block closes
                    // the subkey; the hive key built from the handle is released through the safe
                    // handle.
                    if (hkcuHive != null && (hkcuHive = hkcuHive.OpenSubKey(SettingsCategoryPolicy)) != null)
                    {
                        var value = hkcuHive.GetValue(EnableDesktopLockForUser);
                        if (value != null)
                        {
                            isDesktopLockEnabled = Convert.ToBoolean(value);
                        }
                    }
                }
            }
            catch (Exception)
            { }

            finally
            {
                // Reverting only after a successful impersonation keeps the thread from dropping
                // an identity it never took on.
                if (impersonationSuccess) RevertToSelf();
                hkcuHive?.Close();
            }
            return isDesktopLockEnabled;
        }

        /// <summary>
        /// Returns the per-user value from the current user's policy key, irrespective of the setting of the 'Allow enable of Desktop lock on machine' policy key.
        /// </summary>
        private bool? IsDesktopLockEnabledInHkcuGpo()
        {
            bool? isDesktopLockEnabled = null;
            try
            {
                using (var policyKey = Registry.CurrentUser.OpenSubKey(SettingsCategoryPolicy))
                {
                    if (policyKey != null)
                    {
                        var value = policyKey.GetValue(EnableDesktopLockForUser);
                        if (value != null)
                        {
                            isDesktopLockEnabled = Convert.ToBoolean(value);
                        }

                        policyKey.Close();
                    }
                }
            }
            catch (Exception)
            { }

            return isDesktopLockEnabled;
        }

        /// <summary>
        /// Values match the native token information classes in order starting at 1, so members
        /// must not be reordered or inserted.
        /// </summary>
        private enum TOKEN_INFORMATION_CLASS
        {
            /// <summary>
            /// The buffer receives a TOKEN_USER structure that contains the user account's SID.
            /// </summary>
            TokenUser = 1,

            /// <summary>
            /// The buffer receives a TOKEN_GROUPS structure that contains the group accounts associated with the user account's SID.
            /// </summary>
            TokenGroups,

            /// <summary>
            /// The buffer receives a TOKEN_PRIVILEGES structure that contains the privileges of the user account's SID.
            /// </summary>
            TokenPrivileges,

            /// <summary>
            /// The buffer receives a TOKEN_OWNER structure that contains the default owner security identifier (SID) for newly created objects.
            /// </summary>
            TokenOwner,

            /// <summary>
            /// The buffer receives a TOKEN_PRIMARY_GROUP structure that contains the default primary group SID for newly created objects.
            /// </summary>
            TokenPrimaryGroup,

            /// <summary>
            /// The buffer receives a TOKEN_DEFAULT_DACL structure that contains the default DACL for newly created objects.
            /// </summary>
            TokenDefaultDacl,

            /// <summary>
            /// The buffer receives a TOKEN_SOURCE structure that contains the source of the token. TOKEN_QUERY_SOURCE access is needed to retrieve this information.
            /// </summary>
            TokenSource,

            /// <summary>
            /// The buffer receives a TOKEN_TYPE value that indicates whether the token is a primary or impersonation token.
            /// </summary>
            TokenType,

            /// <summary>
            /// The buffer receives a SECURITY_IMPERSONATION_LEVEL value that indicates the impersonation level of the token. If the access token is not an impersonation token, the function fails.
            /// </summary>
            TokenImpersonationLevel,

            /// <summary>
            /// The buffer receives a TOKEN_STATISTICS structure that contains various token statistics.
            /// </summary>
            TokenStatistics,

            /// <summary>
            /// The buffer receives a TOKEN_GROUPS structure that contains the list of restricting SIDs in a restricted token.
            /// </summary>
            TokenRestrictedSids,

            /// <summary>
            /// The buffer receives a DWORD value that indicates the Terminal Services session identifier that is associated with the token.
            /// </summary>
            TokenSessionId,

            /// <summary>
            /// The buffer receives a TOKEN_GROUPS_AND_PRIVILEGES structure that contains the user SID, the group accounts, the restricted SIDs, and the authentication ID associated with the token.
            /// </summary>
            TokenGroupsAndPrivileges,

            /// <summary>
            /// Reserved.
            /// </summary>
            TokenSessionReference,

            /// <summary>
            /// The buffer receives a DWORD value that is nonzero if the token includes the SANDBOX_INERT flag.
            /// </summary>
            TokenSandBoxInert,

            /// <summary>
            /// Reserved.
            /// </summary>
            TokenAuditPolicy,

            /// <summary>
            /// The buffer receives a TOKEN_ORIGIN value.
            /// </summary>
            TokenOrigin,

            /// <summary>
            /// The buffer receives a TOKEN_ELEVATION_TYPE value that specifies the elevation level of the token.
            /// </summary>
            TokenElevationType,

            /// <summary>
            /// The buffer receives a TOKEN_LINKED_TOKEN structure that contains a handle to another token that is linked to this token.
            /// </summary>
            TokenLinkedToken,

            /// <summary>
            /// The buffer receives a TOKEN_ELEVATION structure that specifies whether the token is elevated.
            /// </summary>
            TokenElevation,

            /// <summary>
            /// The buffer receives a DWORD value that is nonzero if the token has ever been filtered.
            /// </summary>
            TokenHasRestrictions,

            /// <summary>
            /// The buffer receives a TOKEN_ACCESS_INFORMATION structure that specifies security information contained in the token.
            /// </summary>
            TokenAccessInformation,

            /// <summary>
            /// The buffer receives a DWORD value that is nonzero if virtualization is allowed for the token.
            /// </summary>
            TokenVirtualizationAllowed,

            /// <summary>
            /// The buffer receives a DWORD value that is nonzero if virtualization is enabled for the token.
            /// </summary>
            TokenVirtualizationEnabled,

            /// <summary>
            /// The buffer receives a TOKEN_MANDATORY_LABEL structure that specifies the token's integrity level.
            /// </summary>
            TokenIntegrityLevel,

            /// <summary>
            /// The buffer receives a DWORD value that is nonzero if the token has the UIAccess flag set.
            /// </summary>
            TokenUIAccess,

            /// <summary>
            /// The buffer receives a TOKEN_MANDATORY_POLICY structure that specifies the token's mandatory integrity policy.
            /// </summary>
            TokenMandatoryPolicy,

            /// <summary>
            /// The buffer receives the token's logon security identifier (SID).
            /// </summary>
            TokenLogonSid,

            /// <summary>
            /// The buffer receives a DWORD value that is nonzero if the token is an app container token.
            /// </summary>
            TokenIsAppContainer,

            /// <summary>
            /// The buffer receives the capabilities that are associated with an app container token.
            /// </summary>
            TokenCapabilities,

            /// <summary>
            /// The buffer receives the app container SID that is associated with an app container token.
            /// </summary>
            TokenAppContainerSid,

            /// <summary>
            /// The buffer receives the application container number that's associated with an app container token.
            /// </summary>
            TokenAppContainerNumber,

            /// <summary>
            /// The buffer receives an array of user claim attributes.
            /// </summary>
            TokenUserClaimAttributes,

            /// <summary>
            /// The buffer receives an array of device claim attributes.
            /// </summary>
            TokenDeviceClaimAttributes,

            /// <summary>
            /// The buffer receives an array of attributes of the restricted user claim.
            /// </summary>
            TokenRestrictedUserClaimAttributes,

            /// <summary>
            /// The buffer receives an array of attributes of the restricted device claim.
            /// </summary>
            TokenRestrictedDeviceClaimAttributes,

            /// <summary>
            /// The buffer receives an array of TOKEN_GROUPS structures that specify the device groups that the user belongs to.
            /// </summary>
            TokenDeviceGroups,

            /// <summary>
            /// The buffer receives an array of TOKEN_GROUPS structures that specify the restricted device that the user belongs to.
            /// </summary>
            TokenRestrictedDeviceGroups,

            /// <summary>
            /// The buffer receives the following security attributes: the user claims that are associated with the token, the device claims that are associated with the token, the user claims that are associated with the deny-only token, and the device claims that are associated with the deny-only token.
            /// </summary>
            TokenSecurityAttributes,

            /// <summary>
            /// The Buffer receives a DWORD value that is nonzero if the token is a restricted token. 
            /// </summary>
            TokenIsRestricted,

            /// <summary>
            /// The Buffer receives a TOKEN_PROCESS_TRUST_LEVEL value. 
            /// </summary>
            TokenProcessTrustLevel,

            /// <summary>
            /// The buffer receives a TOKEN_PRIVATE_NAMESPACE_INFORMATION structure that specifies the namespace prefix for a process.
            /// </summary>
            TokenPrivateNameSpace,

            /// <summary>
            /// The buffer receives a TOKEN_SECURITY_ATTRIBUTES_AND_OPERATION_INFORMATION structure that specifies the security attributes and operation status for a token. This value is only available when the application's manifest includes a section attribute.
            /// </summary>
            TokenSingletonAttributes,

            TokenBnoIsolation,

            MaxTokenInfoClass
        }

        /// <summary>
        /// Native values 1 to 3; the order must not change because the value read from the token is
        /// cast straight to this type.
        /// </summary>
        private enum TOKEN_ELEVATION_TYPE
        {
            TokenElevationTypeDefault = 1,
            TokenElevationTypeFull,
            TokenElevationTypeLimited
        }

        /// <summary>
        /// User is admin if the logged-in user (or the process user when no token is given)
        /// is in the administrators role or has a full or limited elevation type token.
        /// </summary>
        /// <param name="loggedInUserToken"></param>
        private bool IsUserAdmin(nint loggedInUserToken = 0)
        {
            bool isAdmin = false;
            IntPtr elevationTypePtr = IntPtr.Zero;
            try
            {
                if (loggedInUserToken != 0)
                {
                    // If impersonation fails the check still runs, but against the process user
                    // rather than the token's user.
                    bool impersonationSuccess = ImpersonateLoggedOnUser(loggedInUserToken);
                    isAdmin = IsLoggedInUserAdmin();
                    if (impersonationSuccess) RevertToSelf();
                }
                else
                {
                    isAdmin = IsLoggedInUserAdmin();
                }
            }
            catch (Exception)
            {
                isAdmin = false;
            }
            finally
            {
                if (elevationTypePtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(elevationTypePtr);
            }
            return isAdmin;
        }

        /// <summary>
        /// User is admin if the current thread user is in the administrators role
        /// or has a full or limited elevation type token.
        /// </summary>
        private bool IsLoggedInUserAdmin()
        {
            bool isAdmin = false;
            IntPtr elevationTypePtr = IntPtr.Zero;
            try
            {
                using (WindowsIdentity wi = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal wp = new WindowsPrincipal(wi);
                    // IsInRole only reports true when the token has the administrators group
                    // enabled, so a filtered administrator token is caught by the elevation type
                    // check below.
                    if (wp.IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        isAdmin = true;
                    }
                    else
                    {
                        // TOKEN_ELEVATION_TYPE is a 4-byte value, so an int-sized buffer is
                        // enough.
                        int elevationTypeSize = Marshal.SizeOf(typeof(int));
                        elevationTypePtr = Marshal.AllocHGlobal(elevationTypeSize);

                        var token = wi.Token;
                        if (!GetTokenInformation(
                             token, TOKEN_INFORMATION_CLASS.TokenElevationType,
                             elevationTypePtr, elevationTypeSize, out elevationTypeSize))
                        {
                            var innerException = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                            throw new InvalidOperationException("Couldn't get token information", innerException);
                        }
                        var elevationType = (TOKEN_ELEVATION_TYPE)Marshal.ReadInt32(elevationTypePtr);
                        switch (elevationType)
                        {
                            case TOKEN_ELEVATION_TYPE.TokenElevationTypeDefault:
                                isAdmin = false;
                                break;
                            // Both full and limited elevation types mean the account belongs to
                            // the administrators group, so both count as admin; only the default
                            // type counts as standard.
                            case TOKEN_ELEVATION_TYPE.TokenElevationTypeFull:
                                isAdmin = true;
                                break;
                            case TOKEN_ELEVATION_TYPE.TokenElevationTypeLimited:
                                isAdmin = true;
                                break;
                            default:
                                isAdmin = false;
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                isAdmin = false;
            }
            finally
            {
                if (elevationTypePtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(elevationTypePtr);
            }
            return isAdmin;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool GetTokenInformation(
            IntPtr tokenHandle,
            TOKEN_INFORMATION_CLASS tokenInformationClass,
            IntPtr tokenInformation,
            int tokenInformationLength,
            out int returnLength);
    }
}
