/*
 * Checks how CWAHelper creates, keeps and replaces the client id file in the common application
 * data folder. xUnit builds a new instance for each test, so the constructor and Dispose wrap
 * every test. The constructor saves and removes any existing file so that each test starts without
 * one. Dispose deletes what the test wrote and puts the saved bytes back.
 */
using System;
using System.IO;
using System.Text;
using UtilityDotNet;
using Xunit;

namespace UtilityDotNet.Tests
{
    /// <summary>
    /// The client id file in the common application data folder (/usr/share/Obrotro under Mono);
    /// a file that was there before is put back afterwards.
    /// </summary>
    public class ClientIdTests : IDisposable
    {
        private readonly string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obrotro");
        private readonly string file;
        private readonly string legacyFile;
        private readonly bool folderExisted;
        private readonly byte[] saved;

        public ClientIdTests()
        {
            file = Path.Combine(folder, "ClientInfo.json");
            legacyFile = Path.Combine(folder, "ClientID.txt");
            folderExisted = Directory.Exists(folder);
            // A null snapshot means no file existed, and Dispose then removes the folder instead
            // of restoring a file.
            saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
            File.Delete(file);
        }

        public void Dispose()
        {
            File.Delete(file);
            File.Delete(legacyFile);
            if (saved != null)
                File.WriteAllBytes(file, saved);
            else if (!folderExisted && Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0)
                Directory.Delete(folder);
        }

        [Fact]
        public void ClientIdIsWrittenOnceAndKeptAcrossCalls()
        {
            var helper = new CWAHelper();

            Assert.True(helper.CreateNewClientIdIfNeeded(false));
            string first = helper.GetStoredClientIdForWindows();
            Assert.True(Guid.TryParse(first, out _));
            Assert.Equal(helper.GetClientIdForWindows(), first);
            Assert.Contains("\"version\":\"v3\"", File.ReadAllText(file));

            // The write time is set back to a fixed date so the next assertion can show that the
            // second call did not rewrite the file.
            var stamp = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(file, stamp);
            Assert.True(helper.CreateNewClientIdIfNeeded(false));

            // The timestamp is unchanged even though the call still returned true, so an existing
            // valid file is kept rather than rewritten.
            Assert.Equal(stamp, File.GetLastWriteTimeUtc(file));
            Assert.Equal(first, helper.GetStoredClientIdForWindows());
        }

        /// <summary>
        /// A file is kept only if it is a v3 record with a GUID; trailing NUL characters are
        /// tolerated. A v2 record, a bad GUID or text that is not JSON is replaced.
        /// </summary>
        [Theory]
        [InlineData("{\"version\":\"v3\",\"clientId\":\"0f8fad5b-d9cb-469f-a165-70867728950e\"}", true)]
        [InlineData("{\"version\":\"v3\",\"clientId\":\"0f8fad5b-d9cb-469f-a165-70867728950e\"}\0\0\0", true)]
        [InlineData("{\"version\":\"v2\",\"clientId\":\"0f8fad5b-d9cb-469f-a165-70867728950e\"}", false)]
        [InlineData("{\"version\":\"v3\",\"clientId\":\"not-a-guid\"}", false)]
        [InlineData("not json", false)]
        public void ExistingFileIsKeptOnlyWhenCurrentVersionWithValidGuid(string content, bool kept)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, content, Encoding.UTF8);
            File.WriteAllText(legacyFile, "old id");
            var helper = new CWAHelper();

            Assert.True(helper.CreateNewClientIdIfNeeded(false));

            // A replaced file stores the same id that GetClientIdForWindows reports. The legacy
            // text file is removed in every case.
            string expected = kept ? "0f8fad5b-d9cb-469f-a165-70867728950e" : helper.GetClientIdForWindows();
            Assert.Equal(expected, helper.GetStoredClientIdForWindows());
            Assert.False(File.Exists(legacyFile));
        }

        [Fact]
        public void StoredClientIdIsEmptyWithoutFile()
        {
            // With no file the method returns an empty string rather than null.
            Assert.Equal(string.Empty, new CWAHelper().GetStoredClientIdForWindows());
        }
    }
}
