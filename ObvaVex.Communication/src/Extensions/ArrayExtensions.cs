namespace ObvaVex.Communication.Extensions
{
    /// <summary>Array helpers of the communication layers.</summary>
    public static class ArrayExtensions
    {
        /// <summary>A copy of the items of <paramref name="array"/> from <paramref name="offset"/> to the end.</summary>
        public static T[] Slice<T>(T[] array, int offset)
        {
            return CollectionExtensions.Slice(array, offset);
        }

        /// <summary>A copy of <paramref name="length"/> items of <paramref name="array"/> from <paramref name="offset"/>.</summary>
        public static T[] Slice<T>(T[] array, int offset, int length)
        {
            return CollectionExtensions.Slice(array, offset, length);
        }
    }
}
