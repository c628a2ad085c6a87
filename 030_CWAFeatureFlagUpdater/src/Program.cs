/*
 * Reads LaunchDarkly feature flags for the current Windows user and mirrors them into a per-user
 * registry key. Main holds a session-wide named mutex so only one instance does the work.
 * UpdateFeatureFlag picks the test or production mobile key from a machine-wide registry switch.
 * It builds the LaunchDarkly user from the primary store host and the list of store hosts, then
 * writes every number, bool and string flag under the feature key.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Threading;
using LaunchDarkly.Client;
using LaunchDarkly.Xamarin;
using UtilityDotNet;

namespace CWAFeatureFlagUpdater
{
    class Program
    {
        private const string LDSdk_Key_Env_Test = "YOUR_LAUNCHDARKLY_TEST_MOBILE_KEY"; // CWA feature Flag test env
        private const string LDSdk_Key_Env_Prod = "YOUR_LAUNCHDARKLY_PROD_MOBILE_KEY";  // CWA feature Flag prod env
        private const string REGKEY_FEATURE = @"SOFTWARE\Obrotro\Receiver\Feature";
        private const string REGKEY_STORE_SITES = @"Software\Obrotro\Dazzle\Sites";
        private const string REGVAL_CONFIG_URL = "configUrl";
        private const string LD_CUSTOM_KEY = "CtxStoreHostName";                        // list of store urls as a custom key's value
        private const string LD_CUSTOM_CWA_VERSION_KEY = "CWAVersion";  // CWA version
        private const string REGKEY_OBROTRO_ROOT = @"Software\Obrotro";
        private const string REGVAL_FF_TEST_ENV = "EnableFeatureFlagTestEnv";
        private const string STATIC_CLIENT_ID = "8D3D87F6-A3D9-49BD-8007-825BE81BED7D";

        static void Main(string[] args)
        {
            Mutex mutex = null;
            try
            {
                bool isCreated = false;
                // With initiallyOwned true, the mutex is owned only when this call creates it, so
                // a second instance in the same session sees isCreated false and exits without
                // touching the registry.
                using (mutex = new Mutex(true, @"Local\ObrotroFFUpdater", out isCreated))
                {
                    if (isCreated)
                    {
                        UpdateFeatureFlag();
                        // The release must come before the using block disposes the mutex, because
                        // the creating thread owns it.
                        mutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static void UpdateFeatureFlag()
        {
            try
            {
                string sdkKey = LDSdk_Key_Env_Prod;
                if (IsTestEnvironmentEnabled())
                {
                    sdkKey = LDSdk_Key_Env_Test;
                }

                List<string> uniqueStoreUrlInfo = GetStoreURLInfo();
                string customValue = "";
                // Hosts are joined with a trailing separator, so hosts a.com and b.com give
                // "a.com;b.com;", and no hosts gives an empty string. Repeated hosts are not
                // removed.
                foreach (string storeUrls in uniqueStoreUrlInfo)
                {
                    customValue += storeUrls.ToString();
                    customValue += ";";
                }

                // This fallback is sent as the version attribute whenever the helper throws.
                string cwaVersion = "0.0.0.0";
                try
                {
                    cwaVersion = new CWAHelper().GetAppVersionForWindows();
                }
                catch { }

                User user = User.Builder(GetUserKey()).Custom(LD_CUSTOM_KEY, customValue).Custom(LD_CUSTOM_CWA_VERSION_KEY, cwaVersion).Build();
                TimeSpan startWaitTime = TimeSpan.FromSeconds(10);

                // Streaming is off and Init waits up to 10 seconds, so AllFlags below reads
                // whatever flag values the client has when Init returns.
                LdClient client = LdClient.Init(Configuration.Builder(sdkKey).IsStreamingEnabled(false).Build(), user, startWaitTime);

                using (RegistryKey newkey = Registry.CurrentUser.CreateSubKey(REGKEY_FEATURE))
                {
                    if (newkey != null)
                    {
                        IDictionary<string, LdValue> allFlags = client.AllFlags();
                        // An empty flag set leaves the existing registry values as they are.
                        if (allFlags.Count > 0)
                        {
                            foreach (var flag in allFlags)
                            {
                                int intValue = 0;
                                if (flag.Value.Type == LdValueType.Number && !int.TryParse(flag.Value.ToString(), out intValue))
                                {
                                    continue;
                                }
                                // Every flag that reaches here has its old value removed first.
                                // Flags of a type the switch does not handle, such as arrays,
                                // objects or null, end up deleted and not rewritten.
                                if (newkey.GetValue(flag.Key) != null)
                                {
                                    newkey.DeleteValue(flag.Key);
                                }

                                switch (flag.Value.Type)
                                {
                                    case LdValueType.Number:
                                        // Number flags are stored as DWORD, so only whole values
                                        // that fit in a 32-bit int parse; a fractional or larger
                                        // number is skipped and its stored value is kept.
                                        newkey.SetValue(flag.Key, intValue, RegistryValueKind.DWord);
                                        break;
                                    case LdValueType.Bool:
                                    case LdValueType.String:
                                        // Bools are written as their text form, for example true
                                        // becomes the string "true".
                                        newkey.SetValue(flag.Key, flag.Value.ToString(), RegistryValueKind.String);
                                        break;
                                }
                            }
                        }
                        newkey.Close();
                    }
                }

                // Flush runs before Dispose so any queued analytics events are sent before the
                // client shuts down.
                client.Flush();
                client.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private static string GetUserKey()
        {
            string primaryStoreUrl = null;
            try
            {
                primaryStoreUrl = new CWAHelper().GetPrimaryStoreConfigUrl();

                if (string.IsNullOrEmpty(primaryStoreUrl))
                {
                    primaryStoreUrl = STATIC_CLIENT_ID;
                }
                else
                {
                    primaryStoreUrl = new Uri(primaryStoreUrl).Host.ToLowerInvariant();
                }
            }
            catch
            {
                primaryStoreUrl = STATIC_CLIENT_ID;
            }

            return primaryStoreUrl;
        }

        /// <summary>
        /// Collects the configUrl host of each store site under the current user's sites key. The
        /// first site whose configUrl is missing or unparsable throws, which ends the loop, but the
        /// hosts gathered before it are still returned.
        /// </summary>
        static List<string> GetStoreURLInfo()
        {
            List<string> storeUrls = new List<string>();

            try
            {
                using (RegistryKey sitesKey = Registry.CurrentUser.OpenSubKey(REGKEY_STORE_SITES, false))
                {
                    if (sitesKey != null)
                    {
                        foreach (string storeKeyName in sitesKey.GetSubKeyNames())
                        {
                            using (RegistryKey storeKey = sitesKey.OpenSubKey(storeKeyName))
                            {
                                Uri configUrl = new Uri((string)storeKey.GetValue(REGVAL_CONFIG_URL, null));
                                storeUrls.Add(configUrl.Host);
                            }
                        }
                        sitesKey.Close();
                    }
                }
                
            }
            catch (Exception)
            {
                //Do nothing as we are unable to access registry key.
            }
            return storeUrls;
        }

        /// <summary>
        /// The switch is read from the local machine hive, so it applies to all users. The flags
        /// themselves are written per user.
        /// </summary>
        static bool IsTestEnvironmentEnabled()
        {
            bool retVal = false;
            try
            {
                using (RegistryKey obrotroRootKey = Registry.LocalMachine.OpenSubKey(REGKEY_OBROTRO_ROOT, false))
                {
                    if (obrotroRootKey != null)
                    {
                        // A value stored as anything other than a string makes this cast throw,
                        // and the catch then leaves production selected.
                        string isTestEnv = (string)obrotroRootKey.GetValue(REGVAL_FF_TEST_ENV);
                        if (!string.IsNullOrEmpty(isTestEnv))
                        {
                            // The comparison ignores case, so "True" or "TRUE" enable the test
                            // key, while any other text such as "1" or "yes" keeps production.
                            if((@"true" == isTestEnv.ToLowerInvariant()))
                            {
                                retVal = true;    
                            }                            
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }
    }
}
