/*
 * Holds an ordered sequence of Locations as a path from the root, and Append, the + operator and
 * Head all return new routes built on copied arrays. Equality checks each step with
 * Location.Equals, ordering is lexicographic by step, and the hash comes from the arrow-joined
 * text form.
 */
using System;

namespace GrasshopperIO
{
    public class Route : IEquatable<Route>, IComparable<Route>
    {
        #region construction

        private readonly Location[] _path;

        /// <summary>
        /// A null array gives the empty root route. The array is kept as passed rather than copied;
        /// Append and Head pass in fresh copies.
        /// </summary>
        public Route(params Location[] path)
        {
            _path = path ?? new Location[0];
        }

        public static Route operator +(Route route, Location step)
        {
            return route.Append(step);
        }

        #endregion

        #region properties

        public int Length => _path.Length;

        public Location this[int index] => _path[index];

        public Location Tail => Length > 0 ? _path[Length - 1] : null;

        /// <summary>
        /// A route of one step yields null rather than an empty route; a→b→c gives a→b.
        /// </summary>
        public Route Head
        {
            get
            {
                if (Length <= 1) return null;
                var rep = new Location[Length - 1];
                Array.Copy(_path, rep, Length - 1);
                return new Route(rep);
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// An empty other matches every route.
        /// </summary>
        public bool StartsWith(Route other)
        {
            if (Length < other.Length) return false;
            for (var i = 0; i < other.Length; i++)
                if (!_path[i].Equals(other._path[i]))
                    return false;
            return true;
        }


        public Route Append(Location step)
        {
            if (step is null) throw new ArgumentNullException(nameof(step));
            var rep = new Location[Length + 1];
            Array.Copy(_path, rep, Length);
            rep[Length] = step;
            return new Route(rep);
        }

        public override string ToString()
        {
            return Length == 0 ? "root" : string.Join<Location>("→", _path);
        }

        /// <summary>
        /// Equal routes print identically, because Location.ToString depends only on Name and
        /// Index, which Location.Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is Route r && Equals(r);
        }

        public bool Equals(Route other)
        {
            if (Length != other.Length) return false;
            for (var i = 0; i < Length; i++)
            {
                var a = _path[i];
                var b = other._path[i];
                if (!a.Equals(b)) return false;
            }

            return true;
        }

        /// <summary>
        /// Compares step by step with Location.CompareTo. When one route is a prefix of the other,
        /// the shorter sorts first, so a→b comes before a→b→c.
        /// </summary>
        public int CompareTo(Route other)
        {
            var Limit = Math.Min(Length, other.Length);
            for (var i = 0; i < Limit; i++)
            {
                var a = _path[i];
                var b = other._path[i];
                var compare = a.CompareTo(b);
                if (compare != 0) return compare;
            }

            if (Length < other.Length) return -1;
            if (Length > other.Length) return 1;
            return 0;
        }
        #endregion
    }
}
