/*
 * Holds fixed channel names; each name except VC_INVALID is padded with trailing spaces to exactly
 * seven characters.
 */
namespace Obrotro.RedirectionManager
{
    /// <summary>
    /// Defines channel names
    /// </summary>
    internal static class Constants
    {
        public static string VC_INVALID = "--INVALID--";
        public static string VC_CTXGUSB = "CTXGUSB";
        public static string VC_CTXICA  = "CTXICA ";
        public static string VC_CTXIME  = "CTXIME ";
        public static string VC_CTXWC = "CTXWC  ";
    }

}
