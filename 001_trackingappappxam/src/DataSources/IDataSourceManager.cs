using System.Threading.Tasks;
using trackingapp_appxam.Models;

namespace trackingapp_appxam.DataSources
{
    /// <summary>
    /// Specified DataSource Manager.
    /// </summary>
    public interface IDataSourceManager
    {
        /// <summary>
        /// Gets the Datasource type.
        /// </summary>
        string Type { get; }

        /// <summary>
        /// Enforces running of datasource.
        /// </summary>
        /// <param name="dataSource">The datasource.</param>
        /// <returns>Async Task.</returns>
        Task EnforceRunning(DataSource dataSource);

        /// <summary>
        /// Enforces idle of datasource.
        /// </summary>
        /// <param name="dataSource">The datasource.</param>
        /// <returns>Async Task.</returns>
        Task EnforceIdle(DataSource dataSource);
    }
}
