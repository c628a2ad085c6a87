using System.Collections.Generic;

using Dazzle.Logger;
using Dazzle.Model;

using System.Linq;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Utility class for parsing Obrotro Online prompt mode property string values
    /// </summary>
    public static class ObrotroOnlinePromptModeParser
    {
        /// <summary>
        /// Name of the Obrotro Online prompt mode
        /// </summary>
        public const string OBROTRO_ONLINE_PROMPT_MODE_PROPERTY_KEY = "ObrotroOnlinePromptMode";
        
        /// <summary>
        /// Inspects provided values set and attempts to return a value if it can be found
        /// </summary>
        /// <param name="values">The collection with the prompt mode values expected to be a single element</param>
        /// <param name="trace">The trace module to log info, warnings, errors</param>
        /// <returns>With a value when it is possible to correctly convert specified string to ObrotroOnlinePromptMode or null if not</returns>
        public static ObrotroOnlinePromptMode? ParseFromDescriptionFieldProperty(IEnumerable<string> values, TraceModule trace)
        {
            ObrotroOnlinePromptMode? result = null;
            // A null or empty collection yields null without logging, so a missing property is
            // told apart from a bad one.
            if (null == values || !values.Any())
            {
                return result;
            }

            // Only the first value is read; any further values are ignored.
            string s = values.First();

            // Matching is ordinal and case sensitive, so "none" or " None" falls to the default
            // branch.
            switch (s)
            {
                case "None":
                    return ObrotroOnlinePromptMode.None;
                case "FreeTrial":
                    return ObrotroOnlinePromptMode.FreeTrial;
                case "Corporate":
                    return ObrotroOnlinePromptMode.Corporate;
                default:
                    // An unknown value is logged and returned as null, the same as no value at
                    // all.
                    trace.Error("GoToMeetingPrompt property has an undefined value ({0}). It will be treated as not specified.", s);
                    return result;
            }
        }
    }
}
