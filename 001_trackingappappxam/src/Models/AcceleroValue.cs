namespace trackingapp_appxam.Models
{
    /// <summary>
    /// Represents a value from the accelerometer sensor.
    /// </summary>
    public class AcceleroValue
    {
        /// <summary>
        /// Gets or sets the x value.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the y value.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the z value.
        /// </summary>
        public double Z { get; set; }
    }
}
