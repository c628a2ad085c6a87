/*
 * Implements IFileUtility by passing each call straight to the matching System.IO method, so
 * exceptions and encoding handling are those of File and Directory; CreateDirectory also creates
 * missing parent folders and does nothing for an existing one.
 */
using System.IO;
using System.Text;

namespace UtilityDotNet
{
    /// <summary>
    /// IFileUtility over System.IO.
    /// </summary>
    public class FileUtility : IFileUtility
    {
        public bool DirectoryExists(string path) => Directory.Exists(path);

        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public bool FileExists(string path) => File.Exists(path);

        public void DeleteFile(string path) => File.Delete(path);

        public string ReadAllText(string path, Encoding encoding) => File.ReadAllText(path, encoding);

        public void WriteAllText(string path, string contents, Encoding encoding) => File.WriteAllText(path, contents, encoding);
    }
}
