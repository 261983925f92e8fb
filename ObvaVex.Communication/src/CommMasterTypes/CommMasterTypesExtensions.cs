/*
 * Maps a Bits value to its data-bit count, 7 or 8; any other value, such as an integer cast to
 * Bits, yields -1.
 */
namespace ObvaVex.Communication.CommMasterTypes
{
    public static class CommMasterTypesExtensions
    {
        public static int GetValue(this Bits bits)
        {
            switch (bits)
            {
                case Bits.Bits_7:
                    return 7;

                case Bits.Bits_8:
                    return 8;

                default:
                    return -1;
            }
        }
    }
}
