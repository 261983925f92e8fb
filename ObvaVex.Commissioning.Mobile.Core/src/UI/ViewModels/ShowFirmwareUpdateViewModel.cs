/*
 * Exposes the texts for a firmware update dialog. The title, message and release notes come from
 * DialogFirmwareUpdateSettings and read as empty when the settings or the value are null. The
 * button captions come from the string resources in upper case. Elements1 and Elements2 carry the
 * version details listed under the before and after subtitles. IsChecked and Result are plain
 * properties that nothing here sets.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using System.Collections.Generic;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ShowFirmwareUpdateViewModel : NotificableEntity
    {
        public DialogFirmwareUpdateSettings DialogSettings { get; }

        public ManualResetEvent ManualResetEvent { get; set; }

        public string Title => DialogSettings?.Title ?? string.Empty;

        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message => DialogSettings?.Message ?? string.Empty;

        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        public string ReleaseNotes => DialogSettings?.ReleaseNotes ?? string.Empty;

        public bool IsReleaseNotesVisible => !string.IsNullOrWhiteSpace(ReleaseNotes);

        public string ReleaseNotesTitle => ApplicaStrings.ReleaseNotes + ":";

        public string RemindMeLater => ApplicaStrings.RemindMeLater.ToUpper();

        public string Cancel => ApplicaStrings.Cancel.ToUpper();

        public string Update => ApplicaStrings.Update.ToUpper();

        public string Subtitle1 => ApplicaStrings.Before;

        public string Subtitle2 => ApplicaStrings.After;

        /// <summary>
        /// Unlike the texts, these stay null when there are no settings.
        /// </summary>
        public IEnumerable<string> Elements1 => DialogSettings?.VersionElementsBefore;

        public IEnumerable<string> Elements2 => DialogSettings?.VersionElementsAfter;

        public bool IsChecked { get; set; }

        public DialogResult Result { get; set; }

        public ShowFirmwareUpdateViewModel(DialogFirmwareUpdateSettings settings, ManualResetEvent manualResetEvent)
        {
            DialogSettings = settings;
            ManualResetEvent = manualResetEvent;
        }
    }
}
