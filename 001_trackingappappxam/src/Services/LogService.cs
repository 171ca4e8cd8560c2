/*
 * Stores log messages as rows in a local table reached through the injected table repository, and
 * reads them back or clears them. The three level methods all route through one private writer
 * that can also send the message to App Center Analytics as an event. Reads load the whole table
 * and trim it in memory, so the row order returned by the repository decides which lines count as
 * the last ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using trackingapp_appxam.Models;
using trackingapp_appxam.Repositories;

namespace trackingapp_appxam.Services
{
    /// <summary>
    /// One stored log row, with a display time string next to a numeric Unix time.
    /// </summary>
    public class LogLine : IIdentifiable
    {
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        public long Id { get; set; }
        public long TimeStampLong { get; set; }
        public string TimeStamp { get; set; }
        public string Message { get; set; }
        public string Level { get; set; }
    }

    public class LogService
    {
        private readonly ITableRepository tableRepository;

        public LogService(ITableRepository tableRepository)
        {
            this.tableRepository = tableRepository;
        }

        public void LogError(string message, bool logAsEvent = false) => Log(message, "ERROR", logAsEvent);
        public void LogWarning(string message, bool logAsEvent = false) => Log(message, "WARNING", logAsEvent);
        public void LogInfo(string message, bool logAsEvent = false) => Log(message, "INFO", logAsEvent);

        /// <summary>
        /// Declared async void, so the public level methods return before the row is written and
        /// callers cannot await the insert.
        /// </summary>
        private async void Log(string message, string level, bool logAsEvent = false)
        {
            if (logAsEvent)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(message);
            }
            var table = await tableRepository.GetTable<LogLine>();
            // One DateTime.Now value feeds both timestamp fields so they describe the same
            // instant.
            var dt = DateTime.Now;
            var logLine = new LogLine()
            {
                TimeStamp = dt.ToShortTimeString(),
                TimeStampLong = Utils.DateTimeToUnixTime(dt),
                Message = message,
                Level = level
            };
            await table.InsertAsync(logLine);
        }

        /// <summary>
        /// Loads every row, applies the optional filter, then keeps the tail: with 10 matching
        /// lines and n = 3 it skips 7. If n exceeds the count, the skip count is negative, Skip
        /// passes everything, and all lines are returned.
        /// </summary>
        public async Task<List<LogLine>> GetLastNLogLines(int n, Func<LogLine, bool> premise = null)
        {
            var lines = await (await tableRepository.GetTable<LogLine>()).GetAsync();
            if (premise != null) lines = lines.Where(premise).ToList();
            return lines.Skip(lines.Count - n).ToList();
        }

        public async Task ClearLog()
        {
            var table = await tableRepository.GetTable<LogLine>();
            await table.ClearAsync();
        }
    }
}
