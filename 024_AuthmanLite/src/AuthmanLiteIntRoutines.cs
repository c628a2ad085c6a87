/*
 * Catches navigation to the custom scheme: the factory builds a new handler per request, which
 * reports the request URL to the controller as a successful login-page exit and then cancels the
 * request.
 */
using Dazzle.BaseClassLibrary;
using CefSharp;

namespace AuthmanLite
{
    #region custom scheme handling
    public class OIDCCustomSchemeHandler : ResourceHandler
    {
        public OIDCCustomSchemeHandler() : base("text/html", null, false, null)
        {
        }

        public override CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback)
        {
            AuthmanLiteController alc;
            alc = AuthmanLiteController.GetInstance();
            // With no controller instance, the URL is not reported, but the request is still
            // cancelled.
            if (alc != null)
                alc.ExitLoginPage(request.Url, LoginPageAction.SUCCESS);

            // Cancel means the browser loads nothing for this URL.
            return CefReturnValue.Cancel;
        }

    }

    public class OIDCCustomSchemeHandlerFactory : ISchemeHandlerFactory
    {
        public const string SchemeName = "ctxwinamloauth";

        public IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
        {
            return new OIDCCustomSchemeHandler();
        }
    }
    #endregion
}
