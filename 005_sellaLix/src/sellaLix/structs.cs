/*
 * Declares fixed-size opaque value types for native interop; each type's byte size comes from
 * StructLayout Size, not from its single private field.
 */
using System.Runtime.InteropServices;

namespace sellaLix;

#pragma warning disable CA1401
#pragma warning disable CA1051
#pragma warning disable CA1028
#pragma warning disable CS0169

/// <summary>
/// Size pads this to 16 bytes, though the one int fills only the first four.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct tagRECT
{
    private int _opaque;
}

[StructLayout(LayoutKind.Sequential, Size = 56)]
internal struct tagTEXTMETRICA
{
    private int _opaque;
}

[StructLayout(LayoutKind.Sequential, Size = 60)]
internal struct tagTEXTMETRICW
{
    private int _opaque;
}
