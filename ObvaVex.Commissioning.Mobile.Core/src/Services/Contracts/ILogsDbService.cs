/*
 * A contract for a local log database that is opened, queried, written, pruned and closed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Extensions;

namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface ILogsDbService
    {
        /// <summary>
        /// Opening is synchronous while closing is asynchronous, so callers must await
        /// CloseSQLConnection before assuming it is closed.
        /// </summary>
        void OpenSQLConnection();

        int GetDBVersion();

        Task CloseSQLConnection();

        Task<bool> HasLogsForDevice(string deviceUUID);

        Task<bool> DeleteOldItems();

        Task<bool> DeleteDB();

        #region WRITE

        /// <summary>
        /// The write operations return a Task of int, and the reads return lists of LogItem.
        /// </summary>
        Task<int> SaveItemAsync(LogItem item);

        Task<int> SaveItemsAsync(IEnumerable<LogItem> item);

        Task<int> DeleteItemAsync(LogItem item);

        Task<int> CleanDBAsync();
        #endregion

        #region READ
        Task<List<LogItem>> GetItemsAsync();

        Task<List<LogItem>> GetItemsForDeviceAsync(string deviceUUID);

        /// <summary>
        /// Both period bounds are nullable UTC times, so either end of the range can be left open.
        /// </summary>
        Task<List<LogItem>> GetItemsForDeviceForPeriodAsync(string deviceUUID, DateTime? startTimeUtc, DateTime? endTimeUtc);
        #endregion
    }
}
