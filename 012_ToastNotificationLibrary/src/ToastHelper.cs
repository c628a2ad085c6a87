/*
 * Applies globalization formatting to toast message text and reads the user's data-format
 * preferences from the current-user registry, returning null preferences whenever they are absent
 * or unreadable.
 */
using Dazzle.Logger;
using G11nSDK;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Diagnostics;

namespace ToastNotificationLibrary
{
    public static class ToastHelper
    {
        /// <summary>
        /// Gets the G11n format string from the passed-in message after applying G11n rule  
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="userPreferences">The user preferences.</param>
        /// <returns>Formatted string</returns>
        public static string GetG11nFormatterString(string message, G11nUserPreferences userPreferences)
        {
            try
            {
                // The thread's current culture and the machine's local time zone drive the result,
                // so the same message can format differently across machines or threads.
                return G11nFormatter.FormatMAString(message, CultureInfo.CurrentCulture, TimeZoneInfo.Local, userPreferences);
            }
            catch (Exception)
            {
                Tracer.Misc.Trace("Toast Message : " + message + " Message Received is incorrectly formatted due to Globalisation failure");
                // Any formatting exception is traced and the raw message is returned unchanged, so
                // a toast still shows text.
                return message;
            }
        }

        /// <summary>
        /// Gets the G11n User Preferences
        /// </summary>
        /// <param name="reg">The registry instance</param>
        /// <returns>Returns G11nUserPreference object.</returns>
        public static G11nUserPreferences GetUserPreference(Dazzle.BaseClassLibrary.Registry.IRegistry reg)
        {
            // Stays null when the key is missing or the value is empty, non-string or unparsable.
            G11nUserPreferences userPreferences = null;

            //Fetches User preference from Registry
            using (var regKey = reg.CurrentUser.OpenSubKey("SOFTWARE\\Obrotro\\Dazzle"))
            {
                if (regKey != null)
                {
                    // The empty default and the "as string" cast make a missing or non-string
                    // value skip parsing.
                    string userPreferenceString = regKey.GetValue("UserPreferences", string.Empty) as string;
                    if (!string.IsNullOrEmpty(userPreferenceString))
                    {
                        try
                        {
                            // Only the "dataFormats" property is mapped; if it is absent, the
                            // indexer yields null, ToObject throws, and the catch below logs it.
                            userPreferences = JObject.Parse(userPreferenceString)["dataFormats"].ToObject<G11nUserPreferences>();
                        }
                        catch (Exception ex)
                        {
                            Tracer.DServices.Trace("Exception occur while parsing UserPreferences " + ex.ToString());
                        }
                    }
                }
            }
            return userPreferences;
        }
    }
}
