#nullable enable

using System.Collections.Generic;
using System.Linq;

namespace trackingapp_appxam.Models
{
    /// <summary>
    /// Implements the unique constraint equality check.
    /// </summary>
    /// <typeparam name="T">The type to be compared.</typeparam>
    internal class UniqueConstraintEqualitycomparer<T> : IEqualityComparer<T>
    {
        /// <inheritdoc/>
        public bool Equals(T x, T y)
        {
            // Two nulls count as equal and one null as unequal, so the casts below only ever see
            // non-null values.
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // T must implement IUniqueConstraint or the cast throws; a DataValue compares by its
            // pair of source id and timestamp, element by element.
            return ((IUniqueConstraint)x).ConstraintValue.SequenceEqual(((IUniqueConstraint)y).ConstraintValue);
        }

        /// <inheritdoc/>
        public int GetHashCode(T obj)
        {
            if (obj == null)
            {
                return 0;
            }

            // Equal sequences have equal sums, so equal items hash alike; for example, source 3
            // with timestamp 10 hashes from 13.
            return ((IUniqueConstraint)obj).ConstraintValue.Sum().GetHashCode();
        }
    }
}
