namespace trackingapp_appxam.Models
{
    /// <summary>
    /// Represents a gps value.
    /// </summary>
    public class GpsValue
    {
        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        public double Lng { get; set; }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        public double Lat { get; set; }

        /// <summary>
        /// Gets or sets the timestamp (in seconds).
        /// </summary>
        public long Dt { get; set; }
    }
}
