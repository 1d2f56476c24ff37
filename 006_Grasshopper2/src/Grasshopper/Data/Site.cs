using System;

namespace Grasshopper.Data
{
    /// <summary>
    /// Two-dimensional index that points to an item within a branch of a data tree.
    /// </summary>
    public sealed class Site : IComparable<Site>, IEquatable<Site>
    {
        /// <summary>
        /// Creates a new site object.
        /// </summary>
        /// <param name="path">Link to path in tree.</param>
        /// <param name="item">Link to item in path branch.</param>
        public Site(Path path, int item)
        {
            // The index is checked before the path, so a negative index is reported even when path
            // is null too.
            if (item < 0)
                throw new IndexOutOfRangeException("index must be zero or positive");

            Path = path ?? throw new ArgumentNullException(nameof(path));
            Item = item;
        }

        /// <summary>
        /// Compares two sites for equality.
        /// </summary>
        /// <param name="a">Left hand side of equality.</param>
        /// <param name="b">Right hand side of equality.</param>
        /// <returns>True if equal, false if not.</returns>
        public static bool operator ==(Site a, Site b)
        {
            if (a is null && b is null)
                return true;

            if (a is null)
                return false;

            if (b is null)
                return false;

            if (a.Item != b.Item)
                return false;

            return a.Path == b.Path;
        }

        /// <summary>
        /// Compares two sites for inequality.
        /// </summary>
        /// <param name="a">Left hand side of inequality.</param>
        /// <param name="b">Right hand side of inequality.</param>
        /// <returns>True if not equal, false if equal.</returns>
        public static bool operator !=(Site a, Site b) => !(a == b);

        /// <summary>
        /// Gets the path this site points to.
        /// </summary>
        public Path Path { get; }

        /// <summary>
        /// Gets the index into the path this site points to.
        /// </summary>
        public int Item { get; }

        /// <summary>
        /// Compares this site against another site.
        /// </summary>
        /// <param name="other">Other site.</param>
        /// <returns>Standard comparison value.</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="other"/> is null.</exception>
        public int CompareTo(Site other)
        {
            if (other is null)
                throw new ArgumentNullException(nameof(other));

            // Sites sort by path first, then by item index inside the branch.
            var patres = Path.CompareTo(other.Path);
            if (patres != 0)
                return patres;
            return Item.CompareTo(other.Item);
        }

        /// <inheritdoc/>
        public bool Equals(Site other)
        {
            if (other is null)
                return false;
            if (Item != other.Item)
                return false;
            return Path.Equals(other.Path);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Site anchor && Equals(anchor);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"{Path}[{Item}]";
        }

        /// <inheritdoc />
        public override int GetHashCode() => Path.GetHashCode() ^ Item.GetHashCode();
    }
}
