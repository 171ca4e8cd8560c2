using SQLite;

namespace trackingapp_appxam.Models
{
    /// <summary>
    /// Represents the table of surveys in the database.
    /// </summary>
    public class Survey : IIdentifiable
    {
        /// <summary>
        /// Gets or sets the id of the survey.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the survey name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the survey code.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the JSON string.
        /// </summary>
        public string Json { get; set; }

        /// <summary>
        /// Gets or sets the experiment id binding this survey with an experiment.
        /// </summary>
        public long ExperimentId { get; set; }

        /// <summary>
        /// Gets or sets the timestamp (in seconds) of the first activation of this survey.
        /// </summary>
        public long? FirstDt { get; set; }

        /// <summary>
        /// Gets or sets the CRON string activating the first time of this survey.
        /// </summary>
        public string FirstCron { get; set; }

        /// <summary>
        /// Gets or sets the optional number of seconds that the survey is valid after first being activated.
        /// </summary>
        public long? ValidityS { get; set; }
    }
}
