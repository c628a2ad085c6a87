using System;

namespace UtilityDotNet.Helper
{
    /// <summary>
    /// Native process access rights, as OpenProcess takes them.
    /// </summary>
    [Flags]
    public enum ProcessAccessFlags : uint
    {
        QueryInformation = 0x00000400
    }
}
