using System.IO;
using TestSupport;
using Xunit;

namespace BrandingHelper.Tests
{
    /// <summary>
    /// The brand as BrandingHelper and BrandingHelperUI get it in a program (BrandedMessage, on
    /// an Xvfb display): from the branding library of the install folder that the registry names, which
    /// gives the brand values of the install key.
    /// </summary>
    public class BrandingTests : IClassFixture<XvfbServer>
    {
        /// <summary>
        /// The key these tests write the install folder and brand values under for BrandingHelper
        /// to read.
        /// </summary>
        private const string InstallKey = @"Software\Obrotro\Install\ICA Client";
        private static readonly string Exe = Sandbox.BuiltFile("tests/BrandedMessage", "BrandedMessage.exe");

        private readonly XvfbServer xvfb;

        public BrandingTests(XvfbServer xvfb)
        {
            this.xvfb = xvfb;
        }

        private string Show(Sandbox box)
        {
            // A nonzero exit fails the test, with the program's output as the message.
            var (exit, output) = box.Run(Exe, "", display: xvfb.Display);
            Assert.True(exit == 0, output);
            return output;
        }

        [Fact]
        public void TheInstalledLibraryGivesNameTypeAndIconsToTheMessage()
        {
            using (var box = new Sandbox())
            {
                // Points the install folder at the program's own build folder, where the branding
                // library is found.
                box.SetValue(false, InstallKey, "InstallFolder", Path.GetDirectoryName(Exe));
                box.SetValue(false, InstallKey, "BrandName", "Acme Workspace");
                box.SetValue(false, InstallKey, "RebrandingType", 1);
                box.SetValue(false, InstallKey, "HelpURL", "http://127.0.0.1/help");

                string output = Show(box);

                Assert.Contains("name: Acme Workspace", output);
                Assert.Contains("type: 1", output);
                Assert.Contains("help: http://127.0.0.1/help", output);
                Assert.Contains("title: Acme Workspace", output);
                Assert.Contains("icon: 16x16", output);
            }
        }

        [Fact]
        public void AnEmptyNameGivesTheDefaultName()
        {
            using (var box = new Sandbox())
            {
                box.SetValue(false, InstallKey, "InstallFolder", Path.GetDirectoryName(Exe));
                // An empty name is treated as unset. With no RebrandingType written, the library
                // gives type 0.
                box.SetValue(false, InstallKey, "BrandName", "");

                string output = Show(box);

                Assert.Contains("name: Obrotro Workspace", output);
                Assert.Contains("type: 0", output);
                Assert.Contains("title: Obrotro Workspace", output);
            }
        }

        [Fact]
        public void WithoutTheLibraryTheMessageKeepsItsTitleAndTheDefaultsApply()
        {
            using (var box = new Sandbox())
            {
                // The sandbox root holds no branding library, so the built-in defaults apply. The
                // form keeps its own title and gets no icon.
                box.SetValue(false, InstallKey, "InstallFolder", box.Root);

                string output = Show(box);

                Assert.Contains("name: Obrotro Workspace", output);
                Assert.Contains("type: 2", output);
                // An empty help URL means the newline follows "help: " directly.
                Assert.Contains("help: " + System.Environment.NewLine, output);
                Assert.Contains("title: Message", output);
                Assert.Contains("icon: none", output);
            }
        }
    }
}
