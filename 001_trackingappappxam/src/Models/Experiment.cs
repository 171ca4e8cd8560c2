using SQLite;

namespace trackingapp_appxam.Models
{
    /// <summary>
    /// Represents an experiment stored in the database.
    /// </summary>
    public class Experiment : IIdentifiable
    {
        /// <summary>
        /// Gets or sets the id of the experiment.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the experiment code.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the active timestamp start.
        /// </summary>
        public long TsStart { get; set; }

        /// <summary>
        /// Gets or sets the active timestamp end.
        /// </summary>
        public long TsEnd { get; set; }

        /// <summary>
        /// Gets or sets the welcome text.
        /// </summary>
        public string WelcomeText { get; set; }

        /// <summary>
        /// Gets or sets the timezone name.
        /// For example : Europe/Brussels.
        /// </summary>
        public string Timezone { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this experiment is in debug mode.
        /// </summary>
        public bool IsDebug { get; set; }
    }
}
