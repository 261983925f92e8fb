// Stand-in for the outside library Xamarin.CommunityToolkit (not served by NuGet here), written from its callers.
namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>
    /// The toolkit's start-up entry.
    /// </summary>
    public static class XCT
    {
        /// <summary>
        /// Called once at start-up so the platform head links the toolkit in. The stand-in has no platform
        /// parts, so there is nothing to set up.
        /// </summary>
        public static void Init()
        {
        }
    }
}
