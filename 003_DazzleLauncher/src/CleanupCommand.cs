using System;
using Microsoft.Win32;

namespace Dazzle
{
    /// <summary>
    /// The program's reset: Dazzle -cleanup [-once &lt;id&gt;] [-run &lt;step ids&gt;] [-norun &lt;step ids&gt;].
    /// Runs Cleanup.Control.Cleanup, which reads the step switches itself (and the CleanupDisable
    /// value of HKLM\Software\Obrotro\Dazzle). With -once, a cleanup whose id was already recorded
    /// (ReceiverCleanUpId of HKCU\Software\Obrotro) does not run again.
    /// </summary>
    public static class CleanupCommand
    {
        public const string Switch = "-cleanup";
        private const string Elevated = "-elevated";

        public static int Run(string[] args)
        {
            int once = Array.IndexOf(args, "-once");
            if (once != -1 && once + 1 < args.Length)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro"))
                {
                    if (string.Equals(key?.GetValue("ReceiverCleanUpId") as string, args[once + 1], StringComparison.Ordinal))
                    {
                        Console.WriteLine("Cleanup {0} already done", args[once + 1]);
                        return 0;
                    }
                }
            }

            // Per-machine settings are reset only with the rights to do so: ask for them once. The copy
            // started for them gets -elevated and does not ask again (under Mono it is the same user).
            bool perMachine = Cleanup.Control.HasPerMachineInstallOrSettings();
            if (perMachine && !Cleanup.Control.IsRunningAsAdmin)
            {
                if (Array.IndexOf(args, Elevated) == -1 && Cleanup.Control.SwitchToElevated(args[0] + " " + Elevated + " " + string.Join(" ", args, 1, args.Length - 1)))
                {
                    return 0;
                }
                perMachine = false;
            }

            Cleanup.Control.Cleanup(perMachine, false);
            Console.WriteLine("Cleanup done");
            return 0;
        }
    }
}
