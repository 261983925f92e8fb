namespace ObvaVex
{
    /// <summary>Safe reads of arrays by position.</summary>
    public static class ArrayIndexExtensions
    {
        /// <summary>Reads the item at <paramref name="index"/>; false (and the default value) when the array is null or too short.</summary>
        public static bool TryGetValue<T>(this T[] items, int index, out T value)
        {
            if (items != null && index >= 0 && index < items.Length)
            {
                value = items[index];
                return true;
            }

            value = default;
            return false;
        }
    }
}
