using System.Collections.Generic;
using System.Threading.Tasks;
using trackingapp_appxam.Models;

namespace trackingapp_appxam.Repositories
{
    /// <summary>
    /// The base repository interface.
    /// </summary>
    public interface IBaseRepository
    {
        /// <summary>
        /// Gets the experiment with the given ID complete with survey information.
        /// </summary>
        /// <param name="id">The experiment id.</param>
        /// <param name="tracker">The tracker.</param>
        /// <returns>The experiment.</returns>
        Task<ExperimentDto> GetExperiment(long id, Tracker tracker);

        /// <summary>
        /// Persists an object to database.
        /// </summary>
        /// <typeparam name="T">The type of entry.</typeparam>
        /// <param name="items">The entries.</param>
        /// <param name="tracker">The current tracker.</param>
        /// <param name="experiment">The current experiment.</param>
        /// <returns>An async task.</returns>
        Task<int> Persist<T>(IEnumerable<T> items, Tracker tracker, Experiment experiment)
            where T : IIdentifiable, new();

        /// <summary>
        /// Inserts a new tracker record for a given experiment code.
        /// </summary>
        /// <param name="tracker">The tracker to insert.</param>
        /// <param name="experimentCode">The experiment code.</param>
        /// <returns>Async task.</returns>
        Task<Tracker> InsertTrackerForExperimentCode(Tracker tracker, string experimentCode);
    }
}
