using System.Threading.Tasks;
using trackingapp_appxam.Models;

namespace trackingapp_appxam.Repositories
{
    /// <summary>
    /// The table repository interface.
    /// </summary>
    public interface ITableRepository
    {
        /// <summary>
        /// Gets a table of a given type.
        /// </summary>
        /// <typeparam name="T">The entry type.</typeparam>
        /// <returns>The table as an async task.</returns>
        Task<ITable<T>> GetTable<T>() where T : IIdentifiable, new();
    }
}
