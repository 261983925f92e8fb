/*
 * Converts between the app's ScreenOrientationRequest values and Android ScreenOrientation on the
 * current activity, and toggles full-screen window mode. ApplicationConstants.Orientation is the
 * app's default orientation. ChangeOrientation saves the window flags when moving away from that
 * default and writes them back when returning to it. GetOrientation reverses
 * GetNativeOrientationEnum, so each of the five request values survives a set-then-read round
 * trip.
 */
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using Xamarin.Essentials;
using IoC = ObvaVex.IoC;
using ObvaVex.Commissioning.Mobile.Services.Events;
using Android.Content.PM;
using Android.Views;
using System;
using AndroidX.Core.View;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidOrientationService : IOrientationService
    {
        /// <summary>
        /// Holds the flags captured by the last request for a non-default orientation, and is zero
        /// until such a request happens.
        /// </summary>
        private WindowManagerFlags _originalFlags;

        /// <summary>
        /// Example mappings: LandscapeLeft becomes native Portrait, Portrait becomes User (the
        /// user's preference), and any unlisted value also becomes User.
        /// </summary>
        public ScreenOrientation GetNativeOrientationEnum(ScreenOrientationRequest orientation)
        {
            switch (orientation)
            {
                case ScreenOrientationRequest.Portrait:
                    return ScreenOrientation.User;
                case ScreenOrientationRequest.Landscape:
                    return ScreenOrientation.Landscape;
                case ScreenOrientationRequest.LandscapeLeft:
                    return ScreenOrientation.Portrait;
                case ScreenOrientationRequest.LandscapeRight:
                    return ScreenOrientation.ReverseLandscape;
                case ScreenOrientationRequest.PortraitUpsideDown:
                    return ScreenOrientation.ReversePortrait;
                default:
                    return ScreenOrientation.User;
            }
        }
        public void ChangeOrientation(ScreenOrientationRequest orientation, bool allowRotation = true)
        {
            // Returns early when the activity and the request are both at the default already, so
            // the saved flags are not written back again.
            if(Platform.CurrentActivity.RequestedOrientation == GetNativeOrientationEnum(ApplicationConstants.Orientation) &&
               orientation == ApplicationConstants.Orientation)
                return;
            // Every non-default request overwrites the saved flags. Going from one non-default
            // orientation to another therefore keeps the flags of the later step.
            if (orientation != ApplicationConstants.Orientation)
            {
                _originalFlags = Platform.CurrentActivity.Window.Attributes.Flags;
            }
            else
            {
                Platform.CurrentActivity.Window.Attributes.Flags = _originalFlags;
            }
            Platform.CurrentActivity.RequestedOrientation = GetNativeOrientationEnum(orientation);
        }

        /// <summary>
        /// Hiding sets Fullscreen, clears ForceNotFullscreen and DrawsSystemBarBackgrounds, and
        /// hides the system bars, which can be swiped back temporarily. Showing reverses each flag
        /// and restores the bars, with the show-by-touch behaviour.
        /// </summary>
        public void FullscreenFlag(bool hideStatusBar)
        {
            WindowInsetsControllerCompat controller = WindowCompat.GetInsetsController(Platform.CurrentActivity.Window, Platform.CurrentActivity.Window.DecorView);
            if (hideStatusBar)
            {
                Platform.CurrentActivity.Window.AddFlags(WindowManagerFlags.Fullscreen);
                Platform.CurrentActivity.Window.ClearFlags(WindowManagerFlags.ForceNotFullscreen);
                Platform.CurrentActivity.Window.ClearFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                controller.Hide(WindowInsetsCompat.Type.SystemBars());
                controller.SystemBarsBehavior = WindowInsetsControllerCompat.BehaviorShowTransientBarsBySwipe;
            }
            else
            {
                Platform.CurrentActivity.Window.ClearFlags(WindowManagerFlags.Fullscreen);
                Platform.CurrentActivity.Window.AddFlags(WindowManagerFlags.ForceNotFullscreen);
                Platform.CurrentActivity.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                controller.Show(WindowInsetsCompat.Type.SystemBars());
                controller.SystemBarsBehavior = WindowInsetsControllerCompat.BehaviorShowBarsByTouch;
            }
        }

        public ScreenOrientationRequest GetOrientation()
        {
            // Reads the requested orientation, not the physical rotation of the device.
            var rotation =  Platform.CurrentActivity.RequestedOrientation;

            switch (rotation)
            {
                case ScreenOrientation.User:
                case ScreenOrientation.FullSensor:
                    return ScreenOrientationRequest.Portrait;
                case ScreenOrientation.Landscape:
                case ScreenOrientation.SensorLandscape:
                case ScreenOrientation.UserLandscape:
                    return ScreenOrientationRequest.Landscape;
                case ScreenOrientation.ReverseLandscape:
                    return ScreenOrientationRequest.LandscapeRight;

                // Native portrait variants read back as LandscapeLeft, matching the mapping
                // GetNativeOrientationEnum uses when writing.
                case ScreenOrientation.Portrait:
                case ScreenOrientation.SensorPortrait:
                case ScreenOrientation.UserPortrait:
                    return ScreenOrientationRequest.LandscapeLeft;

                case ScreenOrientation.ReversePortrait:
                    return ScreenOrientationRequest.PortraitUpsideDown;
                default:
                    return ScreenOrientationRequest.Portrait;
            }
        }
    }
}
