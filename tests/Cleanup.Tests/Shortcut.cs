using System.IO;
using System.Text;

namespace TestSupport
{
    /// <summary>
    /// Writes a shell shortcut (.lnk) the way the shell does for a local target: header, link info
    /// with the local base path, and the arguments as Unicode string data.
    /// </summary>
    internal static class Shortcut
    {
        public static string Write(string lnk, string target, string arguments = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(lnk));
            using (var w = new BinaryWriter(File.Create(lnk)))
            {
                uint flags = 0x2 | 0x80 | (arguments != null ? 0x20u : 0);
                w.Write(0x4C);
                w.Write(new byte[] { 0x01, 0x14, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00, 0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 });
                w.Write(flags);
                w.Write(new byte[0x4C - 0x18]);

                byte[] path = Encoding.Default.GetBytes(target + "\0");
                const int headerSize = 0x1C, volumeIdSize = 0x11;
                int basePathOffset = headerSize + volumeIdSize;
                int suffixOffset = basePathOffset + path.Length;
                w.Write(suffixOffset + 1);
                w.Write(headerSize);
                w.Write(1);
                w.Write(headerSize);
                w.Write(basePathOffset);
                w.Write(0);
                w.Write(suffixOffset);
                w.Write(volumeIdSize);
                w.Write(3);
                w.Write(0);
                w.Write(0x10);
                w.Write((byte)0);
                w.Write(path);
                w.Write((byte)0);

                if (arguments != null)
                {
                    w.Write((ushort)arguments.Length);
                    w.Write(Encoding.Unicode.GetBytes(arguments));
                }
            }
            return lnk;
        }
    }
}
