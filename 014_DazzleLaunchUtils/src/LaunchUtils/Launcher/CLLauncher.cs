using System.Collections.Generic;
using System.Linq;
using Dazzle.BaseClassLibrary.CustomException;
using Dazzle.LaunchUtils;
using Dazzle.Logger;

namespace LaunchUtils.Launcher
{
    /// <summary>
    /// Launches a resource by connection lease: hands the CL_ launch arguments to the session
    /// manager, which answers through its connection lease events.
    /// </summary>
    public class CLLauncher
    {
        /// <summary>
        /// clSessionId receives the session manager's lease session id. Throws CCMErrorException
        /// when the session manager refuses the launch.
        /// </summary>
        public void LaunchViaCLFile(Dictionary<string, string> clLaunchArgs, ref long clSessionId)
        {
            CCMviaCCMSDK connection = Dazzle.LaunchUtils.CCM.CCM.GetConnection(Dazzle.Config.ObrotroICAPath);
            NameValuePair[] pairs = clLaunchArgs.Select(p => new NameValuePair { Name = p.Key, Value = p.Value }).ToArray();
            int result = connection.CCMLaunchApplicationViaConnectionLease(pairs.Length, pairs, ref clSessionId);
            Tracer.ConnectionLeasing.Trace("Connection lease launch of {0}: result {1}, CL session {2}",
                clLaunchArgs.TryGetValue("CL_RESOURCEKEY", out string key) ? key : string.Empty, result, clSessionId);
            if (result != 0)
            {
                throw new CCMErrorException(result, "Connection lease launch failed");
            }
        }
    }
}
