/*
 * Two plain data holders with public string fields, one deriving from EventArgs.
 */
namespace AccountConfig
{
    public class ValidatePublicCertChainCallbackPayload
    {
        public string validateResult;
    }

    public class SwitchProviderEventArgs : System.EventArgs
    {
        public string Id;
    }
}
