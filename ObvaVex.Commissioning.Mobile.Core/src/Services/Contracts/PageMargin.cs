namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    /// <summary>
    /// The margins of a printed page, in points (1/72 inch).
    /// </summary>
    public class PageMargin
    {
        /// <summary>
        /// Points in a millimetre.
        /// </summary>
        public const double PointsPerMillimeter = 72.0 / 25.4;

        /// <summary>
        /// Creates margins, in points.
        /// </summary>
        public PageMargin(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Margins of <paramref name="millimeters"/> on every side.
        /// </summary>
        public static PageMargin CreateInMillimeters(double millimeters)
        {
            double points = millimeters * PointsPerMillimeter;
            return new PageMargin(points, points, points, points);
        }

        /// <summary>
        /// The left margin in points.
        /// </summary>
        public double Left { get; }

        /// <summary>
        /// The top margin in points.
        /// </summary>
        public double Top { get; }

        /// <summary>
        /// The right margin in points.
        /// </summary>
        public double Right { get; }

        /// <summary>
        /// The bottom margin in points.
        /// </summary>
        public double Bottom { get; }
    }
}
