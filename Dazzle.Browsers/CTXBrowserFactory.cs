/*
 * Creates each browser as a new EdgeBrowser, swapping null options for a default BrowserOptions,
 * so browsers from here never get null options.
 */
using Browsers;

namespace Dazzle.Browsers
{
    public class CTXBrowserFactory : ICTXBrowserFactory
    {
        public ICtxWebBrowser GetBrowser(IBrowserEnvironment environment, string friendlyName, BrowserOptions options)
        {
            return new EdgeBrowser(environment, friendlyName, options ?? new BrowserOptions());
        }
    }
}
