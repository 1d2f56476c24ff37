using System;
using System.Runtime.InteropServices;
using Grasshopper2.Extensions;

namespace Grasshopper2.Collections
{
    /// <summary>
    /// Represents a two-level index based on System.Guid. In theory, this could provide very quick retrieval of any instance value.
    /// </summary>
    /// <typeparam name="T">The type of instance values.</typeparam>
    public sealed class IdTable<T>
    {
        /// <summary>
        /// 256 by 256 buckets indexed by the first two bytes of the ID; each bucket holds an array
        /// of entries.
        /// </summary>
        private readonly GT[][][] _set;

        public IdTable()
        {
            _set = new GT[256][][];
            for (var i = 0; i < _set.Length; i++)
                _set[i] = new GT[256][];
        }

        private IdTable(GT[][][] array) => _set = array;

        private void ToIndices(Guid id, out int i1, out int i2)
        {
            // The bytes come from Guid.ToByteArray, so their order is that method's layout.
            var bytes = id.ToByteArray();
            i1 = bytes[0];
            i2 = bytes[1];
        }

        /// <summary>
        /// Creates a duplicate of this IdTable.
        /// </summary>
        /// <returns>A new IdTable instance.</returns>
        public IdTable<T> Duplicate()
        {
            var clone = new GT[256][][];
            for (var i = 0; i < _set.Length; i++)
            {
                clone[i] = new GT[256][];
                for (var j = 0; j < clone[i].Length; j++)
                {
                    if (_set[i][j] == null) continue;
                    // Only the bucket arrays are cloned; stored values of reference types are
                    // shared between the two tables.
                    clone[i][j] = (GT[])_set[i][j].Clone();
                }
            }

            return new IdTable<T>(clone);
        }

        /// <summary>
        /// Adds a new instance and its corresponding ID to the table.
        /// </summary>
        /// <param name="id">The instance ID.</param>
        /// <param name="value">The instance value.</param>
        /// <returns>True if the instance was added; false if the ID already exists in the table.</returns>
        public bool Add(Guid id, T value)
        {
            ToIndices(id, out var i1, out var i2);

            var current = _set[i1][i2];

            if (current == null)
            {
                _set[i1][i2] = new[] { new GT(id, value), };
                return true;
            }

            for (var i = 0; i < current.Length; i++)
            {
                // An existing ID leaves the stored value unchanged and returns false.
                if (current[i].G == id) return false;
            }

            _set[i1][i2] = current.Append(new GT(id, value));
            return true;
        }

        /// <summary>
        /// Adds or replaces a new instance and its corresponding ID to the table.
        /// </summary>
        /// <param name="id">The instance ID.</param>
        /// <param name="value">The instance value.</param>
        public void Overwrite(Guid id, T value)
        {
            ToIndices(id, out var i1, out var i2);

            var current = _set[i1][i2];

            if (current == null)
            {
                _set[i1][i2] = new[] { new GT(id, value), };
                return;
            }

            for (var i = 0; i < current.Length; i++)
            {
                if (current[i].G != id)
                    continue;

                // Replacing the entry in place writes into the array that a duplicated table does
                // not share, since buckets are cloned.
                current[i] = new GT(id, value);
                return;
            }

            _set[i1][i2] = current.Append(new GT(id, value));
        }

        /// <summary>
        /// Removes an instance from the table.
        /// </summary>
        /// <param name="id">The ID of the instance.</param>
        /// <returns>True if the instance was removed; false if the ID was not found in the table.</returns>
        public bool Remove(Guid id)
        {
            ToIndices(id, out var i1, out var i2);

            var current = _set[i1][i2];

            if (current != null)
            {
                for (var i = 0; i < current.Length; i++)
                {
                    if (current[i].G != id)
                        continue;

                    if (current.Length == 1)
                    {
                        // An emptied bucket goes back to null so later lookups skip it.
                        _set[i1][i2] = null;
                    }
                    else
                    {
                        _set[i1][i2] = current.RemoveAt(i);
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Attempts to find an instance in the table.
        /// </summary>
        /// <param name="id">The instance ID.</param>
        /// <param name="value">The output instance value.</param>
        /// <returns>True if the ID exists in the table; false otherwise.</returns>
        public bool Find(Guid id, out T value)
        {
            ToIndices(id, out var i1, out var i2);

            var current = _set[i1][i2];
            if (current != null)
            {
                for (var i = 0; i < current.Length; i++)
                {
                    if (current[i].G == id)
                    {
                        value = current[i].T;
                        return true;
                    }
                }
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Wraps the combination of a Guid and an instance of T.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private readonly struct GT
        {
            /// <summary>
            /// Entries pair the ID with its value in one element, so a bucket needs only one array.
            /// </summary>
            public readonly Guid G;
            public readonly T T;

            public GT(Guid g, T t)
            {
                G = g;
                T = t;
            }
        }
    }
}
