using System;

namespace ObvaVex.Commissioning.Services
{
    public class CommunicationStatusService
    {
        #region Attributes and Properties

        /// <summary>
        ///     Edit time of last modification
        /// </summary>
        DateTime? lastEditTime;
        public DateTime LastEditTime => lastEditTime ?? DateTime.Now;

        /// <summary>
        ///     Current Status
        /// </summary>
        public string LastStatus { get; private set; } = string.Empty;

        #endregion

        /// <summary>
        ///     Updates the last status
        /// </summary>
        public void UpdateStatus(string status)
        {
            LastStatus = status;
            lastEditTime = DateTime.Now;
        }
    }
}
