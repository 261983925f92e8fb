/*
 * Calls the Xamarin Community Toolkit's XCT.Init through a sealed internal class that editors hide
 * from code completion.
 */
using Android.App;
using Android.OS;
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class XCTInitCaller
    {
        public void CallInit()
        {
            XCT.Init();
        }
    }
}
