/*
 * Maps a tracking device to a SQLite row, tied to a study by ExperimentId.
 */
using SQLite;

namespace trackingapp_appxam.Models
{
    public class Tracker : IIdentifiable
    {
        /// <summary>
        /// Keys rows by Id, so each tracker needs a distinct value.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }
        public string Imei { get; set; }
        public string Name { get; set; }
        public long ExperimentId { get; set; }
        public bool Enabled { get; set; } = true;
    }
}
