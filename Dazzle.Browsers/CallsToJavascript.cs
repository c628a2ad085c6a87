namespace Dazzle.Browsers
{
    /// <summary>
    /// Calls page script functions through the browser that shows the page.
    /// </summary>
    public class CallsToJavascript : ICallsToJavascript
    {
        private readonly ICtxWebBrowser browser;

        public CallsToJavascript(ICtxWebBrowser browser)
        {
            this.browser = browser;
        }

        public void invokeScriptAsync(string functionName, params object[] args)
        {
            browser.ExecuteScriptAsync(functionName, args);
        }
    }
}
