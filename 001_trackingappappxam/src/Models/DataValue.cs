using SQLite;

namespace trackingapp_appxam.Models
{
    /// <summary>
    /// Represents the datavalue table in the database.
    /// </summary>
    public class DataValue : IIdentifiable, IUniqueConstraint
    {
        /// <summary>
        /// Gets or sets the id of this data value.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the id of the tracker.
        /// </summary>
        public long TrackerId { get; set; }
        /// <summary>
        /// Gets or sets the datasource id corresponding to the local DataCollectionSourceId.
        /// </summary>
        public long DataCollectionSourceId { get; set; }

        /// <summary>
        /// Gets or sets the timestamp in seconds.
        /// </summary>
        public long Ts { get; set; }

        /// <summary>
        /// Gets or sets the data JSON string.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets the constraint value array.
        /// </summary>
        public long[] ConstraintValue
        {
            get
            {
                return new long[] { DataCollectionSourceId, Ts };
            }
        }
    }
}
