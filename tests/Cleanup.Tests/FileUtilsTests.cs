using System;
using System.IO;
using Xunit;

namespace Cleanup.Tests
{
    /// <summary>
    /// FileUtils.SafeDeleteDirectory keeps the folders noted with NoteDirectoryToLeave (and the path
    /// to them), and deletes everything else it can.
    /// </summary>
    public class FileUtilsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own root.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "fileutils-" + Guid.NewGuid().ToString("N"));

        private string Make(params string[] parts)
        {
            // Creates any missing parent folders and returns the file's full path.
            string path = Path.Combine(root, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "x");
            return path;
        }

        [Fact]
        public void AProtectedDescendantKeepsItsBranchOnly()
        {
            string kept = Make("data", "Program Files", "app.exe");
            string sibling = Make("data", "cache", "c.xml");
            string file = Make("data", "top.xml");
            // A read-only file must still be deleted.
            string readOnly = Make("data", "ro.xml");
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);
            // Only data/Program Files is protected. The data folder survives as part of the path
            // to it, while cache and the loose files go.
            FileUtils.NoteDirectoryToLeave(Path.Combine(root, "data", "Program Files"));

            FileUtils.SafeDeleteDirectory(Path.Combine(root, "data"));

            Assert.True(File.Exists(kept));
            Assert.False(Directory.Exists(Path.GetDirectoryName(sibling)));
            Assert.False(File.Exists(file));
            Assert.False(File.Exists(readOnly));
        }

        [Fact]
        public void AProtectedFolderItselfIsNotTouched()
        {
            string kept = Make("keep", "sub", "a.txt");
            FileUtils.NoteDirectoryToLeave(Path.Combine(root, "keep"));

            FileUtils.SafeDeleteDirectory(Path.Combine(root, "keep"));

            Assert.True(File.Exists(kept));
        }

        [Fact]
        public void AFolderSharingAPrefixWithAProtectedOneIsDeleted()
        {
            // "a/bc" begins with the text of "a/b". Protection must compare whole path segments,
            // so a/b is still deleted.
            Make("a", "bc", "kept.txt");
            string gone = Make("a", "b", "gone.txt");
            FileUtils.NoteDirectoryToLeave(Path.Combine(root, "a", "bc"));

            FileUtils.SafeDeleteDirectory(Path.Combine(root, "a", "b"));

            Assert.False(Directory.Exists(Path.GetDirectoryName(gone)));
        }

        [Fact]
        public void ProtectedPathsAreExpandedLikeTheDeletedOnes()
        {
            Environment.SetEnvironmentVariable("CLEANUP_TEST_ROOT", root);
            string kept = Make("env", "Program Files", "app.exe");
            string gone = Make("env", "other.txt");
            // Written with a lower-case variable name and backslashes. It must still match the
            // deleted path once both are expanded.
            FileUtils.NoteDirectoryToLeave(@"%cleanup_test_root%\env\Program Files");

            FileUtils.SafeDeleteDirectory(@"%CLEANUP_TEST_ROOT%\env");

            Assert.True(File.Exists(kept));
            Assert.False(File.Exists(gone));
        }

        public void Dispose()
        {
            // Read-only files can make Directory.Delete fail, so their attributes are reset first.
            foreach (string file in Directory.Exists(root) ? Directory.GetFiles(root, "*", SearchOption.AllDirectories) : new string[0])
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }
    }
}
