/*
 * Keeps a validated name with an optional non-negative index, and compares, hashes and prints the
 * pair as one value. Names must pass a fixed character whitelist plus rules on null, empty and
 * surrounding whitespace, and the constructor throws on any failure. A hash is computed once from
 * the name and index and is checked first in every equality test, before the ordinal name
 * comparison. The implicit string cast parses "name#index" text and caches each result in a shared
 * concurrent dictionary keyed by the raw text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using BitConverter = System.BitConverter;
using xxHashSharp;

namespace GrasshopperIO
{

    public class Location : IComparable<Location>, IEquatable<Location>
    {
        #region static

        // Allowed chars are: Digits, Symbols, Latin, Greek, DiacriticUpper and DiacriticLower
        private const string Digits = "0123456789";
        /// <summary>
        /// The only whitespace in the whole set is the plain space, and '#' is absent, so a name
        /// can never contain '#' and it can safely split name from index in ToString and the string
        /// cast.
        /// </summary>
        private const string Symbols = " _()[]{}<>.:;-+|";
        private const string Latin = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        private const string Greek = "ΑΒΓΔΕΖΗΘΙΚΛΜΝΞΟΠΡΣΤΥΦΧΨΩαβγδεζηθικλμνξοπρςστυφχψω";
        private const string DiacriticUpper = "ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖØÙÚÛÜÝĀĂĆĈĊČĎĐĒĔĖĘĚĜĞĠĢĤĦĨĪĬĮİĴĶĹŁĻĽŃŅŇŌŎŐŒŔŖŘŚŜŞŠŢŤŨŪŬŮŰŲŴŶŸŹŻŽ";
        private const string DiacriticLower = "àáâãäåæçèéêëìíîïðñòóôõöøùúûüýþÿāăąćĉċčďđēĕėęěĝğġģĥħĩīĭįıĳĵķĺļľŀłńņňŉŋōŏőœŕŗřśŝşšţťũūŭůűųŵŷźżž";

        public const string AllowedChars = Digits + Symbols + Latin + Greek + DiacriticUpper + DiacriticLower;

        /// <summary>
        /// Built once from AllowedChars so that each per-character check in IsAllowedName is a set
        /// lookup rather than a scan of the string.
        /// </summary>
        private static readonly HashSet<char> _allowedSet = new HashSet<char>(AllowedChars);

        public static bool IsAllowedChar(char c)
        {
            return _allowedSet.Contains(c);
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure wins: null, empty, leading
        /// whitespace, trailing whitespace, then each character in turn. On success violation is
        /// null; on failure it holds a message, so for "a#b" it names '#' with its code U+0023.
        /// </summary>
        public static bool IsAllowedName(string name, out string violation)
        {
            if (name is null)
            {
                violation = "Name may not be a null string.";
                return false;
            }

            if (name.Length == 0)
            {
                violation = "Name must contain at least one character.";
                return false;
            }

            if (char.IsWhiteSpace(name[0]))
            {
                violation = "Name may not start with a whitespace character.";
                return false;
            }
            if (char.IsWhiteSpace(name[name.Length - 1]))
            {
                violation = "Name may not end with a whitespace character.";
                return false;
            }

            foreach (var c in name)
            {
                if (!IsAllowedChar(c))
                {
                    violation = $"Name may not contain character '{c}' (U+{((int) c):x4})";
                    return false;
                }
            }

            violation = null;
            return true;
        }

        /// <summary>
        /// Cache for the implicit string cast, keyed by the exact text given (for example "pt#2")
        /// rather than by the parsed name; the shown code never removes entries.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Location> _locations = new ConcurrentDictionary<string, Location>();

        #endregion

        #region properties

        public string Name { get; }

        /// <summary>
        /// -1 means no index, because the constructor clamps every negative input to -1.
        /// </summary>
        public int Index { get; }

        public bool IsIndexed => Index >= 0;

        #endregion

        #region construction

        public Location(string name)
            : this(name, -1)
        {
        }

        /// <summary>
        /// Throws for any name that IsAllowedName rejects. The hash is taken from the clamped
        /// Index, so new Location("a", -7) hashes, compares and prints exactly like new
        /// Location("a").
        /// </summary>
        public Location(string name, int index)
        {
            if (name is null) throw new ArgumentNullException(nameof(name));
            if (!IsAllowedName(name, out var violation)) throw new ArgumentException(violation);

            Name  = name;
            Index = Math.Max(-1, index);
            _hash = ComputeHash(name, Index);
        }

        /// <summary>
        /// Runs xxHash with seed 13 over the UTF-8 bytes of the name, then over the four bytes of
        /// the index only when it is non-negative. As a result "a" with no index and "a" with index
        /// 0 feed different input.
        /// </summary>
        private static int ComputeHash(string name, int index)
        {
            var algo = new xxHash();
            algo.Init(13);
            var data = Encoding.UTF8.GetBytes(name);
            algo.Update(data, data.Length);
            if (index >= 0)
            {
                var bytes = BitConverter.GetBytes(index);
                algo.Update(bytes, 4);
            }
            return (int)algo.Digest();
        }

        #endregion

        #region hash & equality

        /// <summary>
        /// Set once in the constructor; Equals and both operators compare it first, so most unequal
        /// pairs are rejected before any string comparison.
        /// </summary>
        private readonly int _hash;

        /// <summary>
        /// Orders by name with culture-invariant comparison, then by index, so an unindexed
        /// location (-1) sorts before index 0 of the same name. A null other sorts first.
        /// </summary>
        public int CompareTo(Location other)
        {
            if (ReferenceEquals(other, null)) return 1;
            var nameOrder = string.Compare(Name, other.Name, StringComparison.InvariantCulture);
            if (nameOrder != 0) return nameOrder;
            return Index.CompareTo(other.Index);
        }

        public bool Equals(Location other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (_hash != other._hash) return false;
            if (Index != other.Index) return false;
            if (!Name.Equals(other.Name, StringComparison.Ordinal)) return false;
            return true;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            var loc = obj as Location;
            return !ReferenceEquals(loc, null) && Equals(loc);
        }

        public override string ToString()
        {
            if (IsIndexed)
                return $"{Name}#{Index}";
            return Name;
        }

        public override int GetHashCode()
        {
            return _hash;
        }

        /// <summary>
        /// Uses the same checks as Equals, plus reference shortcuts: two nulls are equal, and one
        /// null against a non-null is not.
        /// </summary>
        public static bool operator ==(Location a, Location b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null)) return false;
            if (ReferenceEquals(b, null)) return false;
            if (a._hash != b._hash) return false;
            if (a.Index != b.Index) return false;
            if (!a.Name.Equals(b.Name, StringComparison.Ordinal)) return false;
            return true;
        }

        public static bool operator !=(Location a, Location b)
        {
            if (ReferenceEquals(a, b)) return false;
            if (ReferenceEquals(a, null)) return true;
            if (ReferenceEquals(b, null)) return true;
            if (a._hash != b._hash) return true;
            if (a.Index != b.Index) return true;
            if (!a.Name.Equals(b.Name, StringComparison.Ordinal)) return true;
            return false;
        }
        #endregion

        #region cast operators

        /// <summary>
        /// A cache hit returns the stored instance. Otherwise the text is split at its first '#'
        /// and the rest is parsed as an int: "a#" or "a#x" throws FormatException, and a rejected
        /// name throws from the constructor before anything is cached.
        /// </summary>
        public static implicit operator Location(string text)
        {
            if (text is null) throw new ArgumentNullException(nameof(text));
            if (_locations.TryGetValue(text, out var loc))
                return loc;
            var name  = text;
            var index = -1;
            var hash  = text.IndexOf('#');
            if (hash >= 0)
            {
                name = text.Substring(0, hash);
                if (!int.TryParse(text.Substring(hash + 1), out index))
                    throw new FormatException("Location name#index format is not valid");
            }

            loc = new Location(name, index);
            // If another thread stored this text first, its entry is kept and this call still
            // returns its own new, equal instance.
            _locations.AddOrUpdate(text, loc, (k, v) => v);
            return loc;
        }

        #endregion
    }
}
