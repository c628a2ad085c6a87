namespace System.Numerics
{
    /// <summary>
    /// net48 lacks System.Numerics.BitOperations: the one member this library calls.
    /// </summary>
    internal static class BitOperations
    {
        /// <summary>
        /// Index of the highest set bit (0 for 0).
        /// </summary>
        public static int Log2(uint value)
        {
            int log = 0;
            while ((value >>= 1) != 0)
            {
                log++;
            }

            return log;
        }
    }
}
