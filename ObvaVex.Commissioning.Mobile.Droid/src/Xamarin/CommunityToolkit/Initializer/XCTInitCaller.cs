/*
 * Makes the Xamarin Community Toolkit ready by calling XCT.Init from CallInit.
 */
#nullable enable

namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            Xamarin.CommunityToolkit.Helpers.XCT.Init();
        }
    }
}
