using System;
using System.Collections.Generic;
using System.Linq;

namespace DocumentationPlatform
{
    /// <summary>
    /// An immutable list of strings; every instance drops null entries, and the array constructor
    /// also drops blank entries, trims and removes duplicates.
    /// </summary>
    public sealed class Strings
    {
        private readonly string[] _array;
        private static readonly string[] _empty = new string[0];

        public Strings()
        {
            _array = _empty;
        }

        private Strings(params string[] array)
        {
            if (array == null)
            {
                _array = _empty;
                return;
            }
            // Distinct runs after trimming, so " a" and "a" count as the same entry.
            _array = array
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim())
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// Entries are converted with ToString; the private constructor then trims them and removes
        /// duplicates again.
        /// </summary>
        public static implicit operator Strings(Array array)
        {
            if (array == null) return new Strings();
            if (array.Length == 0) return new Strings();

            List<string> collection = new List<string>(array.Length);
            foreach (object element in array)
            {
                if (element == null) continue;
                string tx = element.ToString();
                // we need to remove null or empty strings
                if (string.IsNullOrEmpty(tx)) continue;

                // check for duplicates
                bool duplicate = false;
                foreach (string control in collection)
                {
                    if (string.Equals(control, tx,
                        StringComparison.InvariantCulture))
                    {
                        duplicate = true;
                        break;
                    }
                }

                if (duplicate == false) collection.Add(tx);
            }

            return new Strings(collection.ToArray());
        }

        public int Count { get => _array.Length; }

        public string this[int index] => _array[index];

        /// <summary>
        /// Gets an IEnumerable that lists all elements of the string array
        /// </summary>
        public IEnumerable<string> Values
        {
            get
            {
                for (int i = 0; i < _array.Length; i++)
                    yield return _array[i];
            }
        }

        /// <summary>
        /// Returns an array that lists all the strings in the collection
        /// </summary>
        /// <returns></returns>
        public string[] ToArray()
        {
            // A clone is returned so callers cannot change the stored array.
            return (string[])_array.Clone();
        }

        /// <summary>
        /// Concatenates all strings in the collection using the System.Environment.NewLine
        ///  character as a seperator.
        /// </summary>
        /// <returns>
        /// A string that contains all strings in the collection, seperated by the value of System.Environment.NewLine,
        ///  i.e. the return value of the ToString(string) function using System.Environment.NewLine as an argument
        /// </returns>
        public override string ToString()
        {
            return ToString(Environment.NewLine);
        }

        public string ToString(string separator)
        {
            // An empty collection always gives an empty string, whatever separator is passed.
            if (_array.Length == 0) return string.Empty;
            return string.Join(separator, _array);
        }
    }
}
