using SQLite;

namespace trackingapp_appxam.Models
{
    /// <summary>
    /// Represents a survey result completion.
    /// </summary>
    public class SurveyResult : IIdentifiable
    {
        /// <summary>
        /// Gets or sets the id of this survey result.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the id of the tracker.
        /// </summary>
        public long TrackerId { get; set; }

        /// <summary>
        /// Gets or sets the experiment survey id this result corresponds with.
        /// </summary>
        public long ExperimentSurveyId { get; set; }

        /// <summary>
        /// Gets or sets the timestamp at which was started.
        /// </summary>
        public long Ts { get; set; }

        /// <summary>
        /// Gets or sets the timestamp at which was completed.
        /// </summary>
        public long CompletionTs { get; set; }

        /// <summary>
        /// Gets or sets the result JSON string.
        /// </summary>
        public string Result { get; set; }
    }
}
