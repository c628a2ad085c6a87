/*
 * Calls a named page script function with arguments; returns nothing.
 */
namespace Dazzle.Browsers
{
    public interface ICallsToJavascript
    {
        void invokeScriptAsync(string functionName, params object[] args);
    }
}
