namespace ObvaVex.Components.Resources
{
    /// <summary>The outcome of an operation on application data.</summary>
    public enum Errs
    {
        Ok,
        /// <summary>The data to load is missing or not valid.</summary>
        InvalidData,
    }

    /// <summary>Extensions of <see cref="Errs"/>.</summary>
    public static class ErrsExtensions
    {
        /// <summary>Whether <paramref name="err"/> tells of a failure.</summary>
        public static bool NotOk(this Errs err) => err != Errs.Ok;
    }
}
