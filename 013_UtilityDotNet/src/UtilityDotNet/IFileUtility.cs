using System.Text;

namespace UtilityDotNet
{
    /// <summary>
    /// File system calls of ClientInfoHandler, behind an interface so that another file system can
    /// be handed in.
    /// </summary>
    public interface IFileUtility
    {
        bool DirectoryExists(string path);

        void CreateDirectory(string path);

        bool FileExists(string path);

        void DeleteFile(string path);

        string ReadAllText(string path, Encoding encoding);

        void WriteAllText(string path, string contents, Encoding encoding);
    }
}
