/*
 * Closes the app by finishing the current activity and those below it that share its affinity.
 */
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidCloseApplicationService : ICloseApplication
    {
        public void CloseApplication() => Platform.CurrentActivity.FinishAffinity();
    }
}
