/*
 * Requests screen orientation and fullscreen changes and reads back the current orientation.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IOrientationService
    {
        /// <summary>
        /// Rotation is allowed by default unless allowRotation is passed as false.
        /// </summary>
        void ChangeOrientation(ScreenOrientationRequest orientation, bool allowRotation = true);

        void FullscreenFlag(bool hideStatusBar);

        ScreenOrientationRequest GetOrientation();
    }
}
