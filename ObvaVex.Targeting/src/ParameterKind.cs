namespace ObvaVex.Targeting
{
    /// <summary>
    /// Values of <see cref="ParameterLayoutInfo.Kind"/>: the item a parameter is read from
    /// (0 coil, 1 discrete input, 2 holding register, 3 input register).
    /// </summary>
    public static class ParameterKind
    {
        /// <summary>A single bit (coil).</summary>
        public const int BIT = 0;

        /// <summary>A value held in registers (holding register).</summary>
        public const int FLOAT32 = 2;
    }
}
