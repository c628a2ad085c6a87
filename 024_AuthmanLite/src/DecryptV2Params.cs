/*
 * Plain data holder with three public string fields, each null until assigned.
 */
namespace AuthmanLite
{
    public class DecryptV2Params
    {
        public string referenceUri;
        public string token;
        public string protectionMode;
    }
}
