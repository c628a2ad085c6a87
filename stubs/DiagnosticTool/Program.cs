// Stand-in for the client's diagnostic tool (Receiver\DiagnosticTools\DiagnosticTool.exe), which the
// program starts for log collection. With -silent it collects without asking: it writes a report of the
// machine and of the program's settings (the Software\Obrotro registry trees of the user and the machine)
// into a new file DazzleDiagnostics-<time>.txt in its folder, prints the file's path and exits 0.
using System;
using System.IO;
using Microsoft.Win32;

namespace DiagnosticTool
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool silent = Array.Exists(args, a => string.Equals(a, "-silent", StringComparison.OrdinalIgnoreCase));
            if (!silent)
            {
                Console.Error.WriteLine("usage: DiagnosticTool -silent");
                return 2;
            }

            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string path = Path.Combine(folder, "DazzleDiagnostics-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt");
            using (var report = new StreamWriter(path))
            {
                report.WriteLine("Collected {0:o} on {1} ({2}), user {3}", DateTime.Now, Environment.MachineName, Environment.OSVersion, Environment.UserName);
                Dump(report, Registry.CurrentUser, @"Software\Obrotro");
                Dump(report, Registry.LocalMachine, @"Software\Obrotro");
            }

            Console.WriteLine(path);
            return 0;
        }

        private static void Dump(TextWriter report, RegistryKey hive, string path)
        {
            using (RegistryKey key = hive.OpenSubKey(path))
            {
                if (key == null)
                {
                    return;
                }

                report.WriteLine("[{0}\\{1}]", hive.Name, path);
                foreach (string name in key.GetValueNames())
                {
                    object value = key.GetValue(name);
                    report.WriteLine("  {0} = {1}", name, value is string[] list ? string.Join(";", list) : value);
                }

                foreach (string sub in key.GetSubKeyNames())
                {
                    Dump(report, hive, path + "\\" + sub);
                }
            }
        }
    }
}
