namespace trackingapp_appxam.Repositories
{
    /// <summary>
    /// Interface for repository that handles simple key/value storing using shared preferences.
    /// </summary>
    public interface IKeyValueRepository
    {
        /// <summary>
        /// Tries to retrieve a stored value with the given key.
        /// </summary>
        /// <typeparam name="T">The type of value.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="obj">The result object if retrieval succeeded.</param>
        /// <returns>True if retrieval succeeded, false otherwise.</returns>
        bool TryGet<T>(string key, out T obj);

        /// <summary>
        /// Tries to retrieve a stored value with the given key.
        /// </summary>
        /// <typeparam name="T">The type of value.</typeparam>
        /// <param name="key">The key.</param>
        /// <returns>Retrieved object if retrieval succeeded, false otherwise.</returns>
        T Get<T>(string key);

        /// <summary>
        /// Sets/overwrites a certain key with a given value.
        /// </summary>
        /// <typeparam name="T">The type of value.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="obj">The object.</param>
        void Set<T>(string key, T obj);
    }
}
