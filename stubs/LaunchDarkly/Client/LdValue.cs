// Stand-in for LaunchDarkly's client SDK (not served): one flag value as the flag service sent it.
using System.Globalization;
using System.Text.Json;

namespace LaunchDarkly.Client
{
    public sealed class LdValue
    {
        private readonly string text;

        private LdValue(LdValueType type, string text)
        {
            Type = type;
            this.text = text;
        }

        public LdValueType Type { get; }

        /// <summary>
        /// The text form: a string as it is, true/false, a number in invariant form, JSON for the
        /// rest.
        /// </summary>
        public override string ToString() => text;

        internal static LdValue FromJson(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return new LdValue(LdValueType.Bool, element.GetBoolean() ? "true" : "false");
                case JsonValueKind.Number:
                    return new LdValue(LdValueType.Number, element.GetDouble().ToString("R", CultureInfo.InvariantCulture));
                case JsonValueKind.String:
                    return new LdValue(LdValueType.String, element.GetString());
                case JsonValueKind.Array:
                    return new LdValue(LdValueType.Array, element.GetRawText());
                case JsonValueKind.Object:
                    return new LdValue(LdValueType.Object, element.GetRawText());
                default:
                    return new LdValue(LdValueType.Null, "null");
            }
        }
    }
}
