namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    /// <summary>
    /// The size of a printed page, in points (1/72 inch).
    /// </summary>
    public class PageSize
    {
        /// <summary>
        /// ISO A4: 210 x 297 mm.
        /// </summary>
        public static PageSize IsoA4 { get; } = new PageSize("ISO_A4", 210.0 * PageMargin.PointsPerMillimeter, 297.0 * PageMargin.PointsPerMillimeter);

        /// <summary>
        /// Creates a page size.
        /// </summary>
        /// <param name="name">The name of the size.</param>
        /// <param name="width">The width in points.</param>
        /// <param name="height">The height in points.</param>
        public PageSize(string name, double width, double height)
        {
            Name = name;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The name of the size (e.g. ISO_A4).
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The width in points.
        /// </summary>
        public double Width { get; }

        /// <summary>
        /// The height in points.
        /// </summary>
        public double Height { get; }
    }
}
