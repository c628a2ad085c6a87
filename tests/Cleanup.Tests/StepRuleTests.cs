using System.IO;
using TestSupport;
using Xunit;

namespace Cleanup.Tests
{
    /// <summary>
    /// Which steps Control.RunBlock lets run: positions of the ids after -run and -norun, and
    /// whole-word matches in CleanupDisable. Observed through three steps: cache (the cache
    /// folder), config (the Receiver key) and sspconfig (the Dazzle key).
    /// </summary>
    public class StepRuleTests
    {
        private static readonly string DazzleExe = Sandbox.BuiltFile("003_DazzleLauncher", "Dazzle.exe");

        [Theory]
        // Only the ids between -run and -norun run; an id listed nowhere does not run.
        [InlineData("-run cache -norun config", null, true, false, false)]
        // -norun before -run: the ids after -run run, the ids between the two do not.
        [InlineData("-norun config -run cache", null, true, false, false)]
        [InlineData("-run cache", null, true, false, false)]
        // "config" in CleanupDisable is a whole word: sspconfig still runs.
        [InlineData("", "config", true, false, true)]
        [InlineData("", "apps config_x cache", false, true, true)]
        public void RunBlockRules(string switches, string cleanupDisable, bool cacheGone, bool receiverGone, bool dazzleGone)
        {
            using (var box = new Sandbox())
            {
                string cache = box.WriteFile(Path.Combine(box.LocalAppData, "Obrotro", "Dazzle", "Cache", "store1.xml"));
                box.SetValue(false, @"Software\Obrotro\Receiver", "EnableX1FTU", 1);
                box.SetValue(false, @"Software\Obrotro\Dazzle", "FirstRunInstallDate", "2026-01-01");
                if (cleanupDisable != null)
                {
                    box.SetValue(true, @"Software\Obrotro\Dazzle", "CleanupDisable", cleanupDisable);
                }

                var (exit, output) = box.Run(DazzleExe, "-cleanup " + switches);

                Assert.True(exit == 0, output);
                Assert.Equal(cacheGone, !File.Exists(cache));
                Assert.Equal(receiverGone, !box.HasKey(false, @"Software\Obrotro\Receiver"));
                Assert.Equal(dazzleGone, !box.HasKey(false, @"Software\Obrotro\Dazzle"));
            }
        }
    }
}
