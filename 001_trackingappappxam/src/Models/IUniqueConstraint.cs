#nullable enable


namespace trackingapp_appxam.Models
{
    /// <summary>
    /// Interface for objects that have a unique constraint.
    /// </summary>
    public interface IUniqueConstraint
    {
        /// <summary>
        /// Gets the constraint value.
        /// </summary>
        long[] ConstraintValue { get; }
    }
}
