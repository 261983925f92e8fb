// Stand-in for the notification service on Android (DroidNotificationService, which posts system notifications):
// each notification is a text file in the Notifications folder of the data directory, removed when it is canceled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace AndroidHost.Services
{
    /// <summary>
    /// Shows and removes notifications.
    /// </summary>
    public class HostNotificationService : INotificationService
    {
        private readonly string directory = Host.Current?.NotificationsDirectory;

        public void Notify(string title, string description, int id, int channelId, string channelName, string channelShortDescription, Dictionary<string, string> args)
        {
            Directory.CreateDirectory(directory);
            var lines = new List<string>
            {
                "Title: " + title,
                "Text: " + description,
                "Channel: " + channelId + " " + channelName,
                "ChannelText: " + channelShortDescription,
            };
            lines.AddRange((args ?? new Dictionary<string, string>()).Select(pair => $"Extra: {pair.Key}={pair.Value}"));
            File.WriteAllLines(Path.Combine(directory, $"{id}.txt"), lines);
            HostLog.Write($"notification {id}: {title}");
        }

        public void Cancel(int id)
        {
            string path = Path.Combine(directory, $"{id}.txt");
            if (File.Exists(path))
                File.Delete(path);
        }
    }
}
