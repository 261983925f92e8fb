// Stand-in for the vendor library File2CFHelper (not on NuGet), written from its callers.
namespace File2CFHelper.HighLevel.CF
{
    /// <summary>The device a platform file is for.</summary>
    public class CFDevice
    {
        /// <summary>Hardware type (the application name).</summary>
        public string HWType { get; set; }
    }
}
