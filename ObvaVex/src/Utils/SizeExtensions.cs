namespace ObvaVex.Utils
{
    /// <summary>Size helpers on integers.</summary>
    public static class SizeExtensions
    {
        /// <summary>
        /// The number of units of <paramref name="unit"/> items that hold <paramref name="size"/> items, rounded up
        /// (bits to bytes: <c>bits.DivideSize(8)</c>); 0 for a size of 0 or less.
        /// </summary>
        public static uint DivideSize(this int size, int unit)
        {
            if (size <= 0 || unit <= 0)
                return 0;
            return (uint)((size + unit - 1) / unit);
        }
    }
}
