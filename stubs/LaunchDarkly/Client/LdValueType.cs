// Stand-in for LaunchDarkly's client SDK (not served): the kinds of JSON value a flag can hold.
namespace LaunchDarkly.Client
{
    public enum LdValueType
    {
        Null,
        Bool,
        Number,
        String,
        Array,
        Object
    }
}
