/*
 * Opens a local PDF in an external viewer. The path is exposed through the app's FileProvider with
 * read permission granted to the receiving app. If no app handles application/pdf, a long toast
 * naming the type is shown instead of an exception propagating.
 */
using Android.Content;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidPdfOpener: IPdfOpener
    {
        public void OpenPDF(string filePath)
        {
            Java.IO.File file = new Java.IO.File(filePath);
            var uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Platform.CurrentActivity, $"{Platform.CurrentActivity.ApplicationContext.PackageName}.provider", file);
            
            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(uri, "application/pdf");
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.GrantReadUriPermission);

            try
            {
                Platform.CurrentActivity.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                Android.Widget.Toast.MakeText(Platform.CurrentActivity, string.Format(Resources.ApplicaStrings.NoApplicationsAvailableForTYPE, ".pdf"), Android.Widget.ToastLength.Long).Show();
            }
        }
    }
}
