/*
 * Stores values in a private array that no member changes after construction. Add returns a new
 * Set with the value appended, or this same instance when an equal value exists. Arrays convert
 * implicitly, with null or empty arrays giving an empty set.
 */
using System;
using System.Collections.Generic;

namespace DocumentationPlatform
{
    public sealed class Set<T>
    {
        private readonly T[] _array;

        public Set()
        {
            _array = new T[0];
        }

        public Set(params T[] array)
        {
            if (array == null)
            {
                this._array = new T[0];
                return;
            }

            // Cloning keeps later changes to the caller's array out of the set.
            this._array = (T[])array.Clone();
        }

        public static implicit operator Set<T>(T[] array)
        {
            if (array == null) return new Set<T>();

            if (array.Length == 0) return new Set<T>();

            return new Set<T>(array);
        }

        #region Accessing values

        public int Count => _array.Length;

        public T this[int index] => _array[index];

        public IEnumerable<T> Values
        {
            get
            {
                for (var i = 0; i < _array.Length; i++) yield return _array[i];
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot alter the stored values.
        /// </summary>
        public T[] ToArray() { return (T[])_array.Clone(); }

        #endregion

        #region Structuring

        public Set<T> Add(T value)
        {
            // Array.IndexOf compares with Equals, so adding 2 to {1, 2} returns this instance
            // unchanged.
            if (Array.IndexOf(_array, value) >= 0) return this;

            // New list
            var array = new T[Count + 1];
            Array.Copy(_array, array, Count);

            // Add value
            array[Count] = value;

            // Return result
            return new Set<T>(array);
        }

        #endregion
    }
}
