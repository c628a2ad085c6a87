/*
 * Creates a web view from an environment, a friendly name and options.
 */
namespace Dazzle.Browsers
{
    public interface ICTXBrowserFactory
    {
        ICtxWebBrowser GetBrowser(IBrowserEnvironment environment, string friendlyName, BrowserOptions options);
    }
}
