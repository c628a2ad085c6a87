namespace Obrotro.RedirectionManager.Manager.Common
{
    /// <summary>
    /// Numeric constants shared with the native side of the channel.
    /// </summary>
    internal static class NativeConstants
    {
        /// <summary>
        /// The radix of the &lt;Size&gt; element that heads each pipe message ("0x" and 8 hex digits).
        /// </summary>
        public const int HEXADECIMAL_RADIX = 16;
    }
}
