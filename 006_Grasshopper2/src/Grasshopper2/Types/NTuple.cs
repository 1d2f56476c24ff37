using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types
{
    /// <summary>
    /// Represents an ordered, immutable collection of named values.
    /// </summary>
    [IoId("00000000-383b-45f5-af4a-69f0c397db09")]
    public sealed class NTuple : IStorable, IEquatable<NTuple>, IComparable<NTuple>
    {
        /// <summary>
        /// An empty aggregate. This object is immutable, so it can be reused across different classes. You should NOT modify this object in any way.
        /// </summary>
        public static NTuple Empty { get; } = new NTuple(new string[0], new IPear[0]);

        /// <summary>
        /// Parallel arrays: _names[i] labels _pears[i], and the two always have the same length.
        /// They are never modified after construction, which is what lets Empty and unchanged
        /// instances be shared.
        /// </summary>
        private readonly string[] _names;
        private readonly IPear[] _pears;

        /// <summary>
        /// Micro-constructor that doesn't validate input. This method is used for performance reasons and
        /// should not be used elsewhere.
        /// </summary>
        private NTuple(string[] names, IPear[] pears)
        {
            // The arrays are kept without copying, so callers must pass arrays nobody else holds
            // or changes.
            _names = names;
            _pears = pears;
        }

        /// <summary>
        /// Initializes a new aggregate with a constant sequence of values.
        /// </summary>
        /// <param name="elements">New aggregate entries.</param>
        public NTuple(params (string, IPear)[] elements)
        {
            _names = new string[elements.Length];
            _pears = new IPear[elements.Length];

            for (int i = 0; i < elements.Length; i++)
            {
                string[] reasons;
                string movedName;

                // The name is stored as given, not as the corrected movedName, so any invalid name
                // throws with all reasons joined. Duplicate names are not checked here, unlike
                // Grow.
                if (IsValidName(elements[i].Item1, out movedName, out reasons))
                {
                    _names[i] = elements[i].Item1;
                    _pears[i] = elements[i].Item2;
                    continue;
                }

                throw new ArgumentException(string.Join(" ", reasons));
            }
        }

        /// <summary>
        /// An unreadable element becomes an error pear rather than a null, so a loaded tuple keeps
        /// its original count.
        /// </summary>
        public NTuple(IReader reader)
        {
            int num = reader.Integer32("Count");

            _names = new string[num];
            _pears = new IPear[num];

            for (int i = 0; i < num; i++)
            {
                _names[i] = reader.String(new Name("Name", i));
                _pears[i] = Garden.ReadPear(reader.FindReader(new Name("Item", i)));
                if (_pears[i] == null) _pears[i] = Garden.Pear("Tuple element could not be read.");
            }
        }

        public void Store(IWriter writer)
        {
            writer.Integer32("Count", Count);

            for (int i = 0; i < Count; i++)
            {
                writer.String(new Name("Name", i), _names[i]);
                // A null pear writes no "Item" entry. On reading, that missing entry comes back as
                // an error pear instead of null.
                if (_pears[i] != null) Garden.WritePear(writer.CreateWriter(new Name("Item", i)), _pears[i]);
            }
        }

        #region names

        private static readonly string DisallowedCharacters = "*?#";

        /// <summary>
        /// Move input name to a valid state.
        /// </summary>
        /// <param name="proposedName"></param>
        /// <param name="validName"></param>
        /// <param name="reasons"></param>
        public static bool IsValidName(string proposedName, out string validName, out string[] reasons)
        {
            var fail = new HashSet<string>();
            var build = new StringBuilder(proposedName.Length);

            for (int i = 0; i < proposedName.Length; i++)
            {
                char c = proposedName[i];

                if (char.IsWhiteSpace(c))
                {
                    // The plain space is the only whitespace kept. Tabs, newlines and the like are
                    // dropped and reported.
                    if (c == ' ') { build.Append(c); continue; }
                    fail.Add("Whitespace characters (other than the regular space) are not allowed in aggregate names.");
                    continue;
                }
                if (char.IsLetter(c) || char.IsDigit(c)) { build.Append(c); continue; }
                if (char.IsControl(c)) { fail.Add("Control characters are not allowed in aggregate names."); continue; }

                bool special = false;
                foreach (char disallow in DisallowedCharacters)
                {
                    if (c != disallow) continue;
                    special = true;
                    fail.Add($"The '{disallow}' character is not allowed in aggregate names.");
                    break;
                }

                if (special)
                    continue;

                // Any other symbol or punctuation outside "*?#" is allowed.
                build.Append(c);
            }

            validName = build.ToString();

            if (validName.Length == 0)
            {
                fail.Add("Aggregate names must contain at least a single character, 'X' has been substituted in this case.");
                validName = "X";
            }

            reasons = fail.ToArrayUnsafe();
            return fail.Count == 0;
        }

        #endregion

        #region algebra

        public static NTuple operator +(NTuple tuple, (string, IPear) element)
        {
            // A null tuple is treated as Empty. Each overload returns a new tuple, and adding a
            // duplicate or invalid name throws.
            return (tuple ?? Empty).Grow(element.Item1, element.Item2);
        }

        public static NTuple operator +(NTuple tuple, (string, bool) element)
        {
            return (tuple ?? Empty).Grow(element.Item1, element.Item2);
        }

        public static NTuple operator +(NTuple tuple, (string, int) element)
        {
            return (tuple ?? Empty).Grow(element.Item1, element.Item2);
        }

        public static NTuple operator +(NTuple tuple, (string, double) element)
        {
            return (tuple ?? Empty).Grow(element.Item1, element.Item2);
        }

        public static NTuple operator +(NTuple tuple, (string, string) element)
        {
            return (tuple ?? Empty).Grow(element.Item1, element.Item2);
        }

        public static NTuple operator +(NTuple tuple, (string, Grasshopper2.Types.Colour.Colour) element)
        {
            return (tuple ?? Empty).Grow(element.Item1, element.Item2);
        }

        public static NTuple operator +(NTuple tuple, (string, Point3d) element)
        {
            return (tuple ?? Empty).Grow(element.Item1, element.Item2);
        }

        public static NTuple operator +(NTuple tuple, (string, Vector3d) element)
        {
            return (tuple ?? Empty).Grow(element.Item1, element.Item2);
        }

        public static NTuple operator +(NTuple tuple, (string, Plane) element)
        {
            return (tuple ?? Empty).Grow(element.Item1, element.Item2);
        }

        /// <summary>
        /// Removal is case-insensitive here, unlike Grow's duplicate check, which is ordinal. Only
        /// the first match is removed.
        /// </summary>
        public static NTuple operator -(NTuple tuple, string name)
        {
            if (tuple == null || tuple.Count == 0) return Empty;
            return tuple.Pare(name, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        public int Count
        {
            get { return _names.Length; }
        }

        public int IndexOf(string name, StringComparison comparison = StringComparison.Ordinal)
        {
            for (int i = 0; i < _names.Length; i++)
                if (string.Equals(name, _names[i], comparison))
                    return i;

            return -1;
        }

        public string Name(int index)
        {
            return _names[index];
        }

        public IPear Pear(int index)
        {
            return _pears[index];
        }

        public IEnumerable<(string name, IPear value)> Elements {
            get {
                for (int i = 0; i < _names.Length; i++)
                    yield return (_names[i], _pears[i]);
            }
        }

        /// <summary>
        /// Writes the entire aggregate as a single string.
        /// </summary>
        public override string ToString()
        {
            string[] strings = new string[Count];

            for (int i = 0; i < Count; i++)
                strings[i] = _names[i] + ":" + _pears[i].Format();

            // Braces are doubled inside the interpolated string to produce literal braces, e.g.
            // "{a:1, b:2}".
            return $"{{{string.Join(", ", strings)}}}";
        }

        #region equality & comparison

        public override bool Equals(object obj)
        {
            return Equals(obj as NTuple);
        }

        /// <summary>
        /// Element order matters and names are compared case-sensitively. Pears are compared using
        /// Garden.PearEquality with its flag set to true.
        /// </summary>
        public bool Equals(NTuple other)
        {
            if (other == null) return false;
            if (Count != other.Count) return false;

            // Check the names first.
            for (int i = 0; i < Count; i++)
                if (!string.Equals(_names[i], other._names[i], StringComparison.Ordinal))
                    return false;

            // Check the data next.
            for (int i = 0; i < Count; i++)
                if (!Garden.PearEquality(_pears[i], other._pears[i], true))
                    return false;

            return true;
        }

        /// <summary>
        /// Orders by names position by position first, then by count when one name list is a prefix
        /// of the other, and only then by pear data.
        /// </summary>
        public int CompareTo(NTuple other)
        {
            if (other == null) return 1;

            // Check the names first.
            for (int i = 0; i < Math.Min(Count, other.Count); i++)
            {
                int comparison = string.CompareOrdinal(_names[i], other._names[i]);
                if (comparison != 0) return comparison;
            }

            // Sort by count second.
            if (Count < other.Count) return -1;
            if (Count > other.Count) return 1;

            // Check the data last.
            for (int i = 0; i < Count; i++)
            {
                int comparison = Garden.PearComparison(_pears[i], other._pears[i], true);
                if (comparison != 0) return comparison;
            }

            return 0;
        }

        /// <summary>
        /// XOR means two tuples holding the same pairs in a different order hash alike. That stays
        /// consistent with Equals, which only requires equal tuples to have equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            for (int i = 0; i < Count; i++)
            {
                hash ^= _names[i].GetHashCode();
                hash ^= _pears[i]?.Item?.GetHashCode() ?? 0;
            }

            return hash;
        }

        #endregion

        public NTuple Grow(string name, IPear pear)
        {
            string[] reasons;
            string movedName;

            if (!IsValidName(name, out movedName, out reasons))
                throw new ArgumentException(string.Join(" ", reasons));

            // Duplicate check is ordinal, so "A" and "a" can both exist in one tuple.
            foreach (var entry in _names)
                if (string.Equals(entry, name, StringComparison.Ordinal))
                    throw new ArgumentException($"The name '{name}' is already defined in this aggregate.");

            string[] names = _names.Append(name);
            IPear[] pears = _pears.Append(pear);

            return new NTuple(names, pears);
        }

        /// <summary>
        /// Adds a named entry to this aggregate, and returns the resulting aggregate.
        /// </summary>
        /// <param name="name">Entry name.</param>
        /// <param name="value">Entry value.</param>
        public NTuple Grow(string name, bool value)
        {
            return Grow(name, Garden.Pear(value));
        }

        /// <summary>
        /// Adds a named entry to this aggregate, and returns the resulting aggregate.
        /// </summary>
        /// <param name="name">Entry name.</param>
        /// <param name="value">Entry value.</param>
        public NTuple Grow(string name, int value)
        {
            return Grow(name, Garden.Pear(value));
        }

        /// <summary>
        /// Adds a named entry to this aggregate, and returns the resulting aggregate.
        /// </summary>
        /// <param name="name">Entry name.</param>
        /// <param name="value">Entry value.</param>
        public NTuple Grow(string name, double value)
        {
            return Grow(name, Garden.Pear(value));
        }

        /// <summary>
        /// Adds a named entry to this aggregate, and returns the resulting aggregate.
        /// </summary>
        /// <param name="name">Entry name.</param>
        /// <param name="value">Entry value.</param>
        public NTuple Grow(string name, string value)
        {
            return Grow(name, Garden.Pear(value));
        }

        /// <summary>
        /// Adds a named entry to this aggregate, and returns the resulting aggregate.
        /// </summary>
        /// <param name="name">Entry name.</param>
        /// <param name="value">Entry value.</param>
        public NTuple Grow(string name, Colour.Colour value)
        {
            return Grow(name, Garden.Pear(value));
        }

        /// <summary>
        /// Adds a named entry to this aggregate, and returns the resulting aggregate.
        /// </summary>
        /// <param name="name">Entry name.</param>
        /// <param name="value">Entry value.</param>
        public NTuple Grow(string name, Point3d value)
        {
            return Grow(name, Garden.Pear(value));
        }

        /// <summary>
        /// Adds a named entry to this aggregate, and returns the resulting aggregate.
        /// </summary>
        /// <param name="name">Entry name.</param>
        /// <param name="value">Entry value.</param>
        public NTuple Grow(string name, Vector3d value)
        {
            return Grow(name, Garden.Pear(value));
        }

        /// <summary>
        /// Adds a named entry to this aggregate, and returns the resulting aggregate.
        /// </summary>
        /// <param name="name">Entry name.</param>
        /// <param name="value">Entry value.</param>
        public NTuple Grow(string name, Plane value)
        {
            return Grow(name, Garden.Pear(value));
        }

        public NTuple Pare(string name, StringComparison comparison)
        {
            int index = IndexOf(name, comparison);
            if (index < 0) return this;

            // Returns the shared Empty instead of allocating a zero-length tuple.
            if (Count == 1) return Empty;

            string[] names = _names.RemoveAt(index);
            IPear[] pears = _pears.RemoveAt(index);
            return new NTuple(names, pears);
        }

        /// <summary>
        /// Removes every entry whose name matches the wildcard pattern, matched ordinally. Returns
        /// this when nothing matched, so callers can test by reference whether anything was
        /// removed.
        /// </summary>
        public NTuple PareWildcard(string name)
        {
            string[] names = new string[_names.Length];
            IPear[] pears = new IPear[_pears.Length];

            int cnt = 0;
            for (int i = 0; i < _names.Length; i++)
            {
                if (_names[i].WildcardMatch(name, StringComparison.Ordinal)) continue;
                names[cnt] = _names[i];
                pears[cnt] = _pears[i];
                cnt++;
            }

            if (cnt == _names.Length) return this;

            Array.Resize(ref names, cnt);
            Array.Resize(ref pears, cnt);
            return new NTuple(names, pears);
        }

        #region get

        /// <summary>
        /// Leaves value untouched on failure, so the caller's current value acts as a fallback
        /// default.
        /// </summary>
        public bool TryGet<T>(string name, StringComparison comparison, ref T value)
        {
            T val;
            if (Get(name, comparison, out val))
            {
                value = val;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Exact type match comes first, then limited conversions: int to double, a whole double to
        /// int, Point3d and Vector3d either way, and anything to string via ToString.
        /// </summary>
        public bool Get<T>(string name, StringComparison comparison, out T value)
        {
            value = default(T);
            int index = IndexOf(name, comparison);
            if (index < 0) return false;

            IPear p = _pears[index];
            if (p == null)
            {
                // A null pear can be treated as default(T). This means we can not
                // successfully read a null value into a non-nullable type.
                if (typeof(T).IsValueType)
                    return false;

                // We'll trust the requested type to be compatible with null... but we can't guarantee that...
                value = default(T);
                return true;
            }

            if (typeof(T).IsAssignableFrom(p.Type))
            {
                value = (T)p.Item;
                return true;
            }

            if (typeof(T) == typeof(double))
            {
                if (p.Item is int)
                {
                    int integer = (int)p.Item;
                    value = (T)(object)(double)integer;
                    return true;
                }
            }

            if (typeof(T) == typeof(int))
            {
                if (p.Item is double)
                {
                    double number = (double)p.Item;
                    // Only doubles that are whole numbers within Int32 range convert, e.g. 3.0
                    // gives 3 while 3.5 fails.
                    if (number.IsInteger32())
                    {
                        value = (T)(object)(int)number;
                        return true;
                    }

                    return false;
                }
            }

            if (typeof(T) == typeof(Point3d))
            {
                if (p.Item is Vector3d)
                {
                    Vector3d vector = (Vector3d)p.Item;
                    value = (T)(object)new Point3d(vector.X, vector.Y, vector.Z);
                    return true;
                }
            }

            if (typeof(T) == typeof(Vector3d))
            {
                if (p.Item is Point3d)
                {
                    Point3d point = (Point3d)p.Item;
                    value = (T)(object)new Vector3d(point.X, point.Y, point.Z);
                    return true;
                }
            }

            if (typeof(T) == typeof(string))
            {
                value = (T)(object)p.Item.ToString();
                return true;
            }
            return false;
        }

        #endregion
    }
}
