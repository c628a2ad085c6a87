/*
 * Contract for fetching an ICA launch file, with its URL returned through an out parameter.
 */
namespace Dazzle.Model
{
    public interface IICAProvider
    {
        string GetICAFile(string privateid, string retryKey, bool allowCredUi, out string url, bool isRequestForPreLaunch, string transactionId);
        bool SetLaunchParam(string strJasonLaunchParam);
    }
}
