/*
 * Interprets an Endianness by its underlying number: values of at most 1 count as big-endian, and
 * odd values count as swapped.
 */
using ObvaVex.Targeting;

/// <summary>
/// Various extensions to enumerators.
/// </summary>
static class EnumExtensions
{
    public static bool IsBigEndian(this Endianness endianness)
        => (int)endianness <= 1;

    public static bool IsSwapped(this Endianness endianness)
        => ((int)endianness % 2) == 1;
}
