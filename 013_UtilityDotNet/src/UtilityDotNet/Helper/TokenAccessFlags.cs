using System;

namespace UtilityDotNet.Helper
{
    /// <summary>
    /// Native token access rights, as OpenProcessToken takes them.
    /// </summary>
    [Flags]
    public enum TokenAccessFlags : uint
    {
        Duplicate = 0x0002,
        Query = 0x0008
    }
}
