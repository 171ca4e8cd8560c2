using System.Collections.Generic;

namespace trackingapp_appxam.Models
{
    /// <summary>
    /// Represents the complete experiment retrieved from the backend
    /// including surveys and datasources.
    /// </summary>
    public class ExperimentDto
    {
        /// <summary>
        /// Gets or sets the experiment.
        /// </summary>
        public Experiment Experiment { get; set; }

        /// <summary>
        /// Gets or sets the surveys.
        /// </summary>
        public List<Survey> Surveys { get; set; }

        /// <summary>
        /// Gets or sets the datasources.
        /// </summary>
        public List<DataSource> DataSources { get; set; }
    }
}
