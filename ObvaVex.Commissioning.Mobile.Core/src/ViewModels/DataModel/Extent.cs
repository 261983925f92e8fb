/*
 * Holds optional minimum and maximum bounds, unset by default, with Type defaulting to Auto.
 */
namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    public class Extent
    {
        public (double? minimum, double? maximum)? Extents { get; set; } = null;
        public ExtentType Type { get; set; } = ExtentType.Auto;
    }
}
