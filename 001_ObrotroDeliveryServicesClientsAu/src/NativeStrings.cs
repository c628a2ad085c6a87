using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    /// <summary>
    /// Header lists cross the API as one block of UTF-16 strings, each NUL-terminated, with an
    /// empty string at the end.
    /// </summary>
    internal static class NativeStrings
    {
        internal static string[] ReadMultiString(IntPtr block)
        {
            var result = new List<string>();
            if (block == IntPtr.Zero)
            {
                return result.ToArray();
            }

            int offset = 0;
            while (true)
            {
                string s = Marshal.PtrToStringUni(block + offset);
                if (string.IsNullOrEmpty(s))
                {
                    break;
                }

                result.Add(s);
                offset += (s.Length + 1) * 2;
            }

            return result.ToArray();
        }

        internal static IntPtr AllocMultiString(IEnumerable<string> strings)
        {
            var sb = new StringBuilder();
            if (strings != null)
            {
                foreach (string s in strings)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        sb.Append(s).Append('\0');
                    }
                }
            }

            sb.Append('\0');
            return Marshal.StringToHGlobalUni(sb.ToString());
        }

        /// <summary>
        /// Copies a string returned by the API and releases it with FreeString.
        /// </summary>
        internal static string TakeString(IntPtr str)
        {
            if (str == IntPtr.Zero)
            {
                return null;
            }

            string s = Marshal.PtrToStringUni(str);
            ObrotroAuthManagerSDK.ObrotroAuthManager_FreeString(str);
            return s;
        }
    }
}
