namespace Windows.Win32.Foundation
{
    /// <summary>
    /// A Win32 result code: zero or positive is success, negative is failure.
    /// </summary>
    internal readonly partial struct HRESULT
    {
        internal readonly int Value;

        internal HRESULT(int value) => this.Value = value;

        public static implicit operator int(HRESULT value) => value.Value;

        public static implicit operator HRESULT(int value) => new HRESULT(value);

        public override string ToString() => string.Format("0x{0:X8}", this.Value);
    }
}
