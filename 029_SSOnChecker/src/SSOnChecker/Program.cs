using System;

namespace SSOnChecker
{
    /// <summary>
    /// Checks whether single sign-on (passthrough) can work with a PNAgent store:
    /// SSOnChecker.exe &lt;config.xml URL of the store&gt; [store name]
    /// Exit code 0: every check passed; 1: a check failed; 2: the store could not be checked.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: SSOnChecker.exe <store config.xml URL> [store name]");
                return 2;
            }

            try
            {
                PnaStore store = new PnaStore(args[0], args.Length > 1 ? args[1] : args[0]);

                bool onServer = store.IsPassthroughEnabledOnServer();
                Console.WriteLine(store);
                Console.WriteLine("Passthrough enabled on server (sson): {0}", onServer);

                bool allowed = store.IsPassthroughAllowed();
                Console.WriteLine("Passthrough allowed by the client (zone logon policy): {0}", allowed);

                bool mpr = MPRNotificationsChecker.IsMprNotificationsEnabled();
                Console.WriteLine("MPR notifications ({0} policy, Windows {1}): {2}", MPRNotificationsChecker.GetApplicableMprGpo(), MPRNotificationsChecker.WindowsVersion, mpr ? "enabled" : "disabled");

                bool passed = onServer && allowed && mpr;
                Console.WriteLine(passed ? "SSON check passed" : "SSON check failed");
                return passed ? 0 : 1;
            }
            catch (Exception ex) when (ex is CheckerException || ex is UriFormatException)
            {
                Console.WriteLine("SSON check error: {0}", ex.Message);
                return 2;
            }
        }
    }
}
