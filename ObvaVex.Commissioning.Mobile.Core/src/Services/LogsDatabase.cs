using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Pribero.Compiler.DataModel;
using ObvaVex.Mobile.Services.Contracts;
using SQLite;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Represents a group of Logs with the same timestamp
    /// </summary>
    public class LogsForTimestamp
    {
        /// <summary>
        /// Logs retrieval timestamp
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// The timestamp in an already formatted string
        /// </summary>
        public string TimestampString { get; set; }

        /// <summary>
        /// All logs retrieved in the same timestamp
        /// </summary>
        public List<LogItem> AssociatedLogs { get; set; } = new List<LogItem>();
    }

    /// <summary>
    /// Represents a Log that is stored in DB
    /// </summary>
    public class LogItem : BaseDataPresentationItem
    {
        /// <summary>
        /// The database identifier
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Return the multistate service
        /// </summary>
        public MultistateService MultistateService => multistateService ?? (multistateService = IoC.Instance.Resolve<MultistateService>());

        /// <summary>
        /// The log type for this log
        /// </summary>
        public int LogType { get; set; }

        /// <summary>
        /// Epoch for this log
        /// </summary>
        public uint EpochSec
        {
            get => epochSec;
            set
            {
                epochSec = value;

                date = DateAndTime.MinValue.AddSeconds(epochSec).AddTicks(ticks);
            }
        }

        /// <summary>
        /// Ticks for this log
        /// </summary>
        public long? Ticks
        {
            get => ticks;
            set
            {
                ticks = value ?? 0;

                date = DateAndTime.MinValue.AddSeconds(epochSec).AddTicks(ticks);
            }
        }

        /// <summary>
        /// The datetime for this log
        /// </summary>
        [Ignore]
        public override DateTime Date
        {
            get => date;
            set
            {
                date = value;

                epochSec = (uint)(DateAndTime.ToSeconds(date));
                ticks = date.Ticks % TimeSpan.TicksPerSecond;
            }
        }

        /// <summary>
        /// The timestamp formatted as a readable format.
        /// </summary>
        public string TimeStampString => LocalDate.ToString(DateUtils.DateTimeFormat);

        /// <summary>
        /// The unique name for the variable.
        /// </summary>
        public string VarName { get; set; }

        /// <summary>
        /// The label for this log.
        /// </summary>
        [Ignore]
        public string Label { get; set; }

        /// <summary>
        /// Helper property to know if the UoM string must not be shown due to multistates feature
        /// </summary>
        public bool ShowUoMString => !MultistateService.HasMultistate(VarName);

        /// <summary>
        /// The converted text value to display
        /// </summary>
        public string ConvertedTextValue
        {
            get
            {
                if (MultistateService.HasMultistate(VarName))
                {
                    return MultistateService.GetEnumFromValue(VarName, Value?.LINT.ToString() ?? string.Empty, DataKind);
                }

                switch(DataKind)
                {
                    case DataKind.REAL:
                    case DataKind.LREAL:
                        return $"{ConvertedDoubleValue:F1}";

                    default:
                        return $"{ConvertedDoubleValue:F0}";
                }
            }
        }

        /// <summary>
        /// The text value of the variable (stored as text for compatibility between DataKinds)
        /// </summary>
        public string TextValue { get; set; }

        /// <summary>
        /// The actual value of the variable
        /// </summary>
        [Ignore]
        public override ValueUnion? Value
        {
            get
            {
                if(!String.IsNullOrWhiteSpace(TextValue.TryParseValue(DataKind, out var retVal)))
                {
                    return null;
                }

                return retVal;
            }
        }

        /// <summary>
        /// The uom as string.
        /// </summary>
        public string UoMString
        {
            get
            {
                if (ISAI_UoM != null)
                {
                    return ((ulong)ISAI_UoM.Value).ToString();
                }

                return UoM?.Id;
            }
            set
            {
                if (ulong.TryParse(value, out ulong uomId))
                {
                    ISAI_UoM = (ISAI_VarUoMT)uomId;
                    UoM = null;
                }
                else
                {
                    UoM = UnitOfMeasure.Parse(value);
                    ISAI_UoM = null;
                }
            }
        }

        /// <summary>
        /// The uom for the variable stored as its numeric value (stored as ulong for compatibility between DataKinds.
        /// </summary>
        [Ignore]
        public override UnitOfMeasure UoM { get => base.UoM; set => base.UoM = value; }

        /// <summary>
        /// The uom for the variable stored as its numeric value, used to set the <see cref="DataKind"/> (stored as ulong for compatibility between DataKinds.
        /// </summary>
        [Ignore]
        public override ISAI_VarUoMT? ISAI_UoM { get => base.ISAI_UoM; set => base.ISAI_UoM = value; }

        /// <summary>
        /// The DataKind (stored as ulong for compatibility reasons)
        /// </summary>
        public uint DK { get => (uint)DataKind; set => DataKind = (DataKind)value; }

        /// <summary>
        /// The <see cref="DataKind"/> for the variable.
        /// </summary>
        [Ignore]
        public override DataKind DataKind { get => base.DataKind; set => base.DataKind = value; }

        /// <summary>
        /// The uuid for the device where this log was logged
        /// </summary>
        public string DeviceUUID { get; set; }

        /// <summary>
        /// The logging table id for this log
        /// </summary>
        public string LogId { get; set; }

        /// <summary>
        /// The name of the logging table
        /// </summary>
        public string LogName { get; set; }

        private DateTime date = DateAndTime.MinValue;
        private MultistateService multistateService;
        private uint epochSec;
        private long ticks;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogItem"/> class.
        /// </summary>
        public LogItem() : base(default(DateTime), default(ValueUnion?), default(DataKind), null, default(ISAI_VarUoMT?))
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogItem"/> class.
        /// </summary>
        /// <param name="date">The timestamp of the acquired data</param>
        /// <param name="value">The Value of the Variable</param>
        /// <param name="dataKind">The DataKind of the Variable</param>
        /// <param name="uom">The unit of measure applied to the variable</param>
        /// <param name="isai_uom">The ISAI's value for the unit of measure applied to the variable</param>
        public LogItem(DateTime date, ValueUnion? value, DataKind dataKind = default, UnitOfMeasure uom = null, ISAI_VarUoMT? isai_uom = null) : base(date, value, dataKind, uom, isai_uom)
        {
            TextValue = value?.ToText(DataKind);
        
        }
    }

    /// <summary>
    /// Represents a Database for stored Logs
    /// </summary>
    public class LogsDatabase : ILogsDbService
    {
        private string dbPath;
        private SQLiteAsyncConnection database;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogsDatabase"/> class and opens the connection.
        /// </summary>
        public LogsDatabase()
        {
            OpenSQLConnection();
        }

        /// <summary>
        /// Gets if the specified device has logs.
        /// </summary>
        /// <param name="deviceUUID"></param>
        public async Task<bool> HasLogsForDevice(string deviceUUID)
        {
            var items = await database.Table<LogItem>().FirstOrDefaultAsync(l => l.DeviceUUID == deviceUUID);
            return items != null;
        }

        /// <summary>
        /// Deletes all stored logs from six months ago or older.
        /// </summary>
        public async Task<bool> DeleteOldItems()
        {
            try
            {
                var oldItems = (await GetItemsAsync()).Where(dbLog => dbLog.Date < DateTime.UtcNow.AddMonths(-6));

                await oldItems.ForEach(async item =>
                {
                    await DeleteItemAsync(item);
                });

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Retrieves all stored Logs
        /// </summary>
        public async Task<List<LogItem>> GetItemsAsync()
        {
            return await database.Table<LogItem>().ToListAsync();
        }

        /// <summary>
        /// Retrieves all stored Logs for a specified Device
        /// </summary>
        /// <param name="deviceUUID">The ID of the device for which to fetch logs</param>
        public async Task<List<LogItem>> GetItemsForDeviceAsync(string deviceUUID)
        {
            return await database.Table<LogItem>().Where(log => log.DeviceUUID == deviceUUID).ToListAsync();
        }

        /// <summary>
        /// Retrieves all stored Logs for a specified Device
        /// </summary>
        /// <param name="deviceUUID">The ID of the device for which to fetch logs</param>
        /// <param name="startTimeUtc">The UTC time from which to start fetching the logs</param>
        /// <param name="endTimeUtc">The UTC time until which to fetch the logs</param>
        public async Task<List<LogItem>> GetItemsForDeviceForPeriodAsync(string deviceUUID, DateTime? startTimeUtc, DateTime? endTimeUtc)
        {
            //Convert DateTime to a uint because of SQLite's `ToListAsync` method bug.
            //Query filtering by DateTime values are NOT allowed.
            var initialQuery = database.Table<LogItem>().Where(log => log.DeviceUUID == deviceUUID);

            if (startTimeUtc.HasValue)
            {
                var startEpoch = Convert.ToUInt32((startTimeUtc.Value - DateAndTime.MinValue).TotalSeconds);
                initialQuery = initialQuery.Where(l => startEpoch < l.EpochSec);
            }

            if (endTimeUtc.HasValue)
            {
                var endEpoch = Convert.ToUInt32((endTimeUtc.Value - DateAndTime.MinValue).TotalSeconds);
                initialQuery = initialQuery.Where(l => l.EpochSec < endEpoch);
            }

            return await initialQuery.ToListAsync();
        }

        /// <summary>
        /// Stores a group of Logs.
        /// </summary>
        /// <param name="items"></param>
        public async Task<int> SaveItemsAsync(IEnumerable<LogItem> items)
        {
            return await database.InsertAllAsync(items, true);
        }

        /// <summary>
        /// Saves or updates a Log
        /// </summary>
        /// <param name="item"></param>
        public async Task<int> SaveItemAsync(LogItem item)
        {
            if (item.Id != 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        /// <summary>
        /// Removes a log from DB
        /// </summary>
        /// <param name="item"></param>
        public async Task<int> DeleteItemAsync(LogItem item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Clear all DB logs
        /// </summary>
        public async Task<int> CleanDBAsync()
        {
            return await database.DeleteAllAsync<LogItem>();
        }

        /// <summary>
        /// Deletes all the DB completely
        /// </summary>
        public async Task<bool> DeleteDB()
        {
            try
            {
                await database.DropTableAsync<LogItem>();
                await database.CreateTableAsync<LogItem>();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets de DB version with which the OpenSQLConnection has been developed.
        /// </summary>
        public int GetDBVersion()
        {
            return 4;
        }

        /// <summary>
        /// Creates the DB and database connection
        /// </summary>
        public void OpenSQLConnection()
        {
            try
            {
                // Creates the directory if not exist (for Android and iOS)
                Directory.CreateDirectory(CommissioningConstants.DatabasesDir);

                dbPath = PathUtils.Combine(CommissioningConstants.DatabasesDir, "logCache.db");

                database = new SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: true);
                database.CreateTableAsync<LogItem>().Wait();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes the database connection
        /// </summary>
        public async Task CloseSQLConnection()
        {
            await database.CloseAsync();
        }
    }
}
