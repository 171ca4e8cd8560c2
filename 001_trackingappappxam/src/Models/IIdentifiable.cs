namespace trackingapp_appxam.Models
{
    /// <summary>
    /// An identifiable object (database table).
    /// </summary>
    public interface IIdentifiable
    {
        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        long Id { get; }
    }
}
