// Stand-in for the orientation service on Android (DroidOrientationService, which sets the activity's requested
// orientation and the full-screen flags): the host keeps both, so the app reads back what it asked for; the screen turns
// to the orientation asked for (Xamarin.Forms' device info, which the display of the Xamarin.Essentials stand-in shows).
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost.Services
{
    /// <summary>
    /// Sets the orientation of the screen.
    /// </summary>
    public class HostOrientationService : IOrientationService
    {
        private ScreenOrientationRequest? requested;

        /// <summary>Whether the status bar is hidden.</summary>
        public bool FullScreen { get; private set; }

        public void ChangeOrientation(ScreenOrientationRequest orientation, bool allowRotation = true)
        {
            if (GetOrientation() == orientation)
                return;
            requested = orientation;
            if (orientation == ScreenOrientationRequest.Portrait || orientation == ScreenOrientationRequest.PortraitUpsideDown)
                Device.Info.CurrentOrientation = DeviceOrientation.Portrait;
            else if (orientation == ScreenOrientationRequest.LandscapeLeft || orientation == ScreenOrientationRequest.LandscapeRight)
                Device.Info.CurrentOrientation = DeviceOrientation.Landscape;
            HostLog.Write($"orientation {orientation}");
        }

        public void FullscreenFlag(bool hideStatusBar)
        {
            FullScreen = hideStatusBar;
            HostLog.Write(hideStatusBar ? "status bar hidden" : "status bar shown");
        }

        /// <summary>The orientation last asked for, else the one the app starts in.</summary>
        public ScreenOrientationRequest GetOrientation()
        {
            return requested ?? ApplicationConstants.Orientation;
        }
    }
}
