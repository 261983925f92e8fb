/*
 * Posts or cancels a local notification identified by an integer id.
 */
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface INotificationService
    {
        /// <summary>
        /// Channel id, name and short description travel with every notification, and args carries
        /// extra string key-value data.
        /// </summary>
        void Notify(string title, string description, int id, int channelId, string channelName, string channelShortDescription, Dictionary<string, string> args);
        void Cancel(int id);
    }
}
