using System;
using SQLite;

namespace trackingapp_appxam.Models
{
    /// <summary>
    /// Represents the database table for a single datasource.
    /// </summary>
    public class DataSource : IIdentifiable
    {
        /// <summary>
        /// Gets or sets the id of the datasource.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the CRON string determining when data gathering
        /// should start.
        /// </summary>
        public string StartCron { get; set; }

        /// <summary>
        /// Gets or sets the duration in seconds.
        /// </summary>
        public long Duration { get; set; }

        /// <summary>
        /// Gets or sets the datasource type (e.g. gps, accelerometer).
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the optional JSON string containing additional properties.
        /// </summary>
        public string Properties { get; set; }
    }
}
