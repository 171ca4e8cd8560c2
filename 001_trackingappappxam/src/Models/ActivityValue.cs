namespace trackingapp_appxam.Models
{
    /// <summary>
    /// Represents an activity value including confidence level.
    /// </summary>
    public class ActivityValue
    {
        /// <summary>
        /// Gets or sets the activity verb.
        /// </summary>
        public string Activity { get; set; }

        /// <summary>
        /// Gets or sets the confidence level (0-100).
        /// </summary>
        public long Confidence { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of the activity observed.
        /// </summary>
        public long Dt { get; set; }
    }
}
