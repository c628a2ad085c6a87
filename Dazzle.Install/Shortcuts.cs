using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dazzle.Logger;

namespace Dazzle.Install
{
    /// <summary>
    /// Reads shell shortcuts (.lnk files, the Shell Link binary format): target path from the
    /// link info's local base path, arguments and icon location from the string data.
    /// </summary>
    public static class Shortcuts
    {
        private const int HeaderSize = 0x4C;
        private const uint HasLinkTargetIDList = 0x1;
        private const uint HasLinkInfo = 0x2;
        private const uint HasName = 0x4;
        private const uint HasRelativePath = 0x8;
        private const uint HasWorkingDir = 0x10;
        private const uint HasArguments = 0x20;
        private const uint HasIconLocation = 0x40;
        private const uint IsUnicode = 0x80;
        private const uint VolumeIDAndLocalBasePath = 0x1;

        /// <summary>
        /// The shortcuts in a folder; none when the folder is empty, missing or unreadable. A file
        /// that is not a readable shortcut is skipped.
        /// </summary>
        public static IEnumerable<IShortcut> GetShortcuts(string folder, SearchOption searchOption)
        {
            List<IShortcut> shortcuts = new List<IShortcut>();
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return shortcuts;
            }

            string[] files;
            try
            {
                files = Directory.GetFiles(folder, "*.lnk", searchOption);
            }
            catch (Exception ex)
            {
                Tracer.Install.Error(ex, "Listing shortcuts in {0}", folder);
                return shortcuts;
            }

            foreach (string file in files)
            {
                try
                {
                    shortcuts.Add(Read(file));
                }
                catch (Exception ex)
                {
                    Tracer.Install.Error(ex, "Reading shortcut {0} (skip)", file);
                }
            }
            return shortcuts;
        }

        /// <summary>
        /// Reads one .lnk file.
        /// </summary>
        public static IShortcut Read(string file)
        {
            byte[] data = File.ReadAllBytes(file);
            if (data.Length < HeaderSize || BitConverter.ToUInt32(data, 0) != HeaderSize)
            {
                throw new InvalidDataException("Not a shell link: " + file);
            }

            uint flags = BitConverter.ToUInt32(data, 0x14);
            int pos = HeaderSize;
            if ((flags & HasLinkTargetIDList) != 0)
            {
                pos += 2 + BitConverter.ToUInt16(data, pos);
            }

            string target = string.Empty;
            if ((flags & HasLinkInfo) != 0)
            {
                int infoSize = (int)BitConverter.ToUInt32(data, pos);
                uint infoFlags = BitConverter.ToUInt32(data, pos + 8);
                if ((infoFlags & VolumeIDAndLocalBasePath) != 0)
                {
                    target = ReadAnsiz(data, pos + (int)BitConverter.ToUInt32(data, pos + 16))
                        + ReadAnsiz(data, pos + (int)BitConverter.ToUInt32(data, pos + 24));
                }
                pos += infoSize;
            }

            bool unicode = (flags & IsUnicode) != 0;
            string arguments = string.Empty;
            string icon = string.Empty;
            foreach (uint flag in new[] { HasName, HasRelativePath, HasWorkingDir, HasArguments, HasIconLocation })
            {
                if ((flags & flag) == 0)
                {
                    continue;
                }
                int count = BitConverter.ToUInt16(data, pos);
                int bytes = unicode ? count * 2 : count;
                string value = (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, pos + 2, bytes);
                pos += 2 + bytes;
                if (flag == HasArguments)
                {
                    arguments = value;
                }
                else if (flag == HasIconLocation)
                {
                    icon = value;
                }
            }

            return new Shortcut(file, target, arguments, icon);
        }

        private static string ReadAnsiz(byte[] data, int offset)
        {
            int end = offset;
            while (end < data.Length && data[end] != 0)
            {
                end++;
            }
            return Encoding.Default.GetString(data, offset, end - offset);
        }

        private sealed class Shortcut : IShortcut
        {
            public Shortcut(string location, string targetPath, string arguments, string iconLocation)
            {
                Location = location;
                TargetPath = targetPath;
                Arguments = arguments;
                IconLocation = iconLocation;
            }

            public string Location { get; }

            public string TargetPath { get; }

            public string Arguments { get; }

            public string IconLocation { get; }
        }
    }
}
