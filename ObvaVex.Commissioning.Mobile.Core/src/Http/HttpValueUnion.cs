using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.Http
{
    /// <summary>
    /// A writable value that the HTTP watches fill while parsing what a server gave (one field set, the one of the
    /// parameter's kind), and that converts to the read-only <see cref="ValueUnion"/>.
    /// </summary>
    public struct HttpValueUnion
    {
        public bool BOOL;
        public long LINT;
        public double LREAL;
        public string STRING;

        /// <summary>
        /// The value of the field that was set: the text, else the real, else the integer, else the boolean (all
        /// unset gives false, which reads 0 as a number).
        /// </summary>
        public static implicit operator ValueUnion(HttpValueUnion value)
        {
            if (value.STRING != null)
                return new ValueUnion(value.STRING);
            if (value.LREAL != 0)
                return new ValueUnion(value.LREAL);
            if (value.LINT != 0)
                return new ValueUnion(value.LINT);
            return new ValueUnion(value.BOOL);
        }
    }
}
