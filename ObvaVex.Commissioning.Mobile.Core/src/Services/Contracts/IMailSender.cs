/*
 * Opens a mail draft with recipient lists and optional attachment paths.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    using System.Collections.Generic;

    public interface IMailSender
    {
        /// <summary>
        /// Attachments default to null, so callers may omit them entirely.
        /// </summary>
        void ShowDraft(string subject, string body, bool html, string[] to, string[] cc, string[] bcc, IEnumerable<string> attachments = null);
    }
}
