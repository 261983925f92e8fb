// Stand-in for the mail sender on Android (DroidMailSender, which opens a mail draft in the user's mail app): each
// draft is a folder in the Mail folder of the data directory holding message.eml and copies of the attachments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace AndroidHost.Services
{
    /// <summary>
    /// Opens a mail draft.
    /// </summary>
    public class HostMailSender : IMailSender
    {
        private readonly string mailDirectory = Host.Current?.MailDirectory;

        public void ShowDraft(string subject, string body, bool html, string[] to, string[] cc, string[] bcc, IEnumerable<string> attachmentPaths = null)
        {
            string directory = Path.Combine(mailDirectory, $"{DateTime.Now:yyyyMMdd-HHmmss-fff}");
            Directory.CreateDirectory(directory);

            var attachments = new List<string>();
            foreach (string sourcePath in attachmentPaths ?? Enumerable.Empty<string>())
            {
                try
                {
                    string name = Path.GetFileName(sourcePath);
                    File.Copy(sourcePath, Path.Combine(directory, name), true);
                    attachments.Add(name);
                }
                catch (Exception)
                {
                }
            }

            var message = new StringBuilder();
            message.AppendLine("To: " + string.Join(", ", to ?? new string[0]));
            message.AppendLine("Cc: " + string.Join(", ", cc ?? new string[0]));
            message.AppendLine("Bcc: " + string.Join(", ", bcc ?? new string[0]));
            message.AppendLine("Subject: " + (subject ?? string.Empty));
            message.AppendLine("Content-Type: " + (html ? "text/html" : "text/plain") + "; charset=utf-8");
            foreach (string name in attachments)
                message.AppendLine("X-Attachment: " + name);
            message.AppendLine();
            message.Append(body ?? string.Empty);
            File.WriteAllText(Path.Combine(directory, "message.eml"), message.ToString());

            HostLog.Write($"mail draft \"{subject}\" with {attachments.Count} attachment(s) in {directory}");
        }
    }
}
