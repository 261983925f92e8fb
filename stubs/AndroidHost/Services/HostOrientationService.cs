// Stand-in for the orientation service on Android (DroidOrientationService, which sets the activity's requested
// orientation and the full-screen flags): the host keeps both, so the app reads back what it asked for.
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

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
