/*
 * Opens an email draft through a send-multiple intent filled with recipients, subject and body.
 * HTML bodies are converted to styled text first. Each attachment path is shared through the app's
 * FileProvider under the "<package>.provider" authority. A path that fails is silently skipped, so
 * the draft may carry fewer attachments than requested.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Text;
using AndroidX.Core.Content;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using Xamarin.Essentials;
using Java.IO;
using IoC = ObvaVex.IoC;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidMailSender : IMailSender
    {
        public void ShowDraft(string subject, string body, bool html, string[] to, string[] cc, string[] bcc, IEnumerable<string> attachmentPaths = null)
        {
            // The multiple-send action is used even without attachments, because ExtraStream is
            // filled with a list of URIs.
            Intent emailIntent = new Intent(Intent.ActionSendMultiple);
            emailIntent.SetType("*/*");
            emailIntent.PutExtra(Intent.ExtraEmail, to);
            emailIntent.PutExtra(Intent.ExtraCc, cc);
            emailIntent.PutExtra(Intent.ExtraBcc, bcc);
            // A null subject is sent as an empty string; recipients and body are passed through
            // unchanged.
            emailIntent.PutExtra(Intent.ExtraSubject, subject ?? string.Empty);
            if (html)
            {
                emailIntent.PutExtra(Intent.ExtraText, Html.FromHtml(body, FromHtmlOptions.SeparatorLineBreakParagraph));
            }
            else
                emailIntent.PutExtra(Intent.ExtraText, body);
            if (attachmentPaths != null)
            {
                var attachmentUriArray = new List<IParcelable>();
                foreach (string sourcePath in attachmentPaths)
                {
                    try
                    {
                        var file = new Java.IO.File(sourcePath);
                        // The file is made readable for everyone (ownerOnly is false) before its
                        // content URI is created.
                        file.SetReadable(true, false);
                        attachmentUriArray.Add(FileProvider.GetUriForFile(Platform.CurrentActivity, $"{Platform.CurrentActivity.ApplicationContext.PackageName}.provider", file));
                    }
                    catch (Exception)
                    {
                    }

                }

                emailIntent.PutParcelableArrayListExtra(Intent.ExtraStream, attachmentUriArray);
            }


            // The draft is started from the current activity with no chooser and no handler check.
            Platform.CurrentActivity.StartActivity(emailIntent);
        }
    }
}
