using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Extensions;

namespace Grasshopper2.Collections
{
    /// <summary>
    /// Represents a class that manages three arrays that contain synchronized values. A single item across the three arrays is referred to as a 'triple'.
    /// </summary>
    /// <typeparam name="T1">The value type of the T1 array.</typeparam>
    /// <typeparam name="T2">The value type of the T2 array.</typeparam>
    /// <typeparam name="T3">The value type of the T3 array.</typeparam>
    public class TripleArray<T1, T2, T3>
    {
        private T1[] _t1;
        private T2[] _t2;
        private T3[] _t3;
        
        private Accessor<T1> _access1;
        private Accessor<T2> _access2;
        private Accessor<T3> _access3;

        /// <summary>
        /// Initializes a new instance of the <see cref="TripleArray{T1,T2,T3}"/> class.
        /// </summary>
        public TripleArray()
        {
            Count = 0;
            // The default constructor starts with room for four triples.
            _t1 = new T1[4];
            _t2 = new T2[4];
            _t3 = new T3[4];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TripleArray{T1,T2,T3}"/> class.
        /// </summary>
        /// <param name="capacity">The initial capacity of the arrays.</param>
        public TripleArray(int capacity)
        {
            if (capacity < 0) throw new ArgumentException("capacity must be larger than or equal to zero.");
            
            Count = 0;
            _t1 = new T1[capacity];
            _t2 = new T2[capacity];
            _t3 = new T3[capacity];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TripleArray{T1,T2,T3}"/> class.
        /// </summary>
        /// <param name="t1Items">Items to initialize the T1 array with.</param>
        /// <param name="t2Items">Items to initialize the T2 array with.</param>
        /// <param name="t3Items">Items to initialize the T3 array with.</param>
        public TripleArray(IEnumerable<T1> t1Items, IEnumerable<T2> t2Items, IEnumerable<T3> t3Items)
        {
            // All three inputs are materialized before checking that their lengths agree.
            _t1 = t1Items.ToArray();
            _t2 = t2Items.ToArray();
            _t3 = t3Items.ToArray();

            if (_t1.Length != _t2.Length) throw new ArgumentException("T1 and T2 collections must have the same size.");
            if (_t1.Length != _t3.Length) throw new ArgumentException("T1 and T3 collections must have the same size.");

            Count = _t1.Length;
        }

        /// <summary>
        /// Gets the number of items in the three lists.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Gets the total capacity of the three lists. This is always larger than or equal to <see cref="Count"/>.
        /// </summary>
        public int Capacity => _t1.Length;

        /// <summary>
        /// Ensures the list has sufficient capacity for the desired number of items.
        /// </summary>
        /// <param name="capacity">A desired list capacity.</param>
        public void EnsureCapacity(int capacity)
        {
            if (Capacity >= capacity) return;

            Array.Resize(ref _t1, capacity);
            Array.Resize(ref _t2, capacity);
            Array.Resize(ref _t3, capacity);

            // Resize allocates new arrays, so the cached accessors are dropped and rebuilt on next
            // use.
            _access1 = null;
            _access2 = null;
            _access3 = null;
        }

        void BumpCapacity()
        {
            // No matter what, we need to grow the arrays.
            var c = (long)Capacity;
            // Same growth rule as the paired array: four times capacity, clamped to 100..100000
            // extra slots.
            var inc = 4 * c;
            inc = Math.Max(inc, 100L);
            inc = Math.Min(inc, 100000L);

            c += inc;
            // Computed in long so the sum is clamped below int.MaxValue instead of overflowing.
            if (c >= int.MaxValue)
                c = (long)int.MaxValue - 1;

            EnsureCapacity((int)c);
        }

        /// <summary>
        /// Gets an enumeration of items in the T1 array.
        /// </summary>
        /// <returns>An enumeration of items.</returns>
        public IEnumerable<T1> T1Items
        {
            get
            {
                for (var i = 0; i < Count; i++)
                    yield return _t1[i];
            }
        }

        /// <summary>
        /// Gets an enumeration of items in the T2 array.
        /// </summary>
        /// <returns>An enumeration of items.</returns>
        public IEnumerable<T2> T2Items
        {
            get
            {
                for (var i = 0; i < Count; i++)
                    yield return _t2[i];
            }
        }

        /// <summary>
        /// Gets an enumeration of items in the T3 array.
        /// </summary>
        /// <returns>An enumeration of items.</returns>
        public IEnumerable<T3> T3Items
        {
            get
            {
                for (var i = 0; i < Count; i++)
                    yield return _t3[i];
            }
        }

        /// <summary>
        /// Converts the contents of the T1 array into an array.
        /// </summary>
        /// <returns>An array with size equal to <see cref="Count"/>.</returns>
        public T1[] ToT1Array()
        {
            var answer = new T1[Count];

            // Only the first Count slots are copied; slots beyond may hold stale values.
            Array.Copy(_t1, answer, Count);

            return answer;
        }

        /// <summary>
        /// Converts the contents of the T2 array into an array.
        /// </summary>
        /// <returns>An array with size equal to <see cref="Count"/>.</returns>
        public T2[] ToT2Array()
        {
            var answer = new T2[Count];

            Array.Copy(_t2, answer, Count);

            return answer;
        }

        /// <summary>
        /// Converts the contents of the T3 array into an array.
        /// </summary>
        /// <returns>An array with size equal to <see cref="Count"/>.</returns>
        public T3[] ToT3Array()
        {
            var answer = new T3[Count];

            Array.Copy(_t3, answer, Count);

            return answer;
        }

        /// <summary>
        /// Gets a read/write access object to the T1 array.
        /// </summary>
        public Accessor<T1> A => _access1 ?? (_access1 = new Accessor<T1>(_t1));

        /// <summary>
        /// Gets a read/write access object to the T2 array.
        /// </summary>
        public Accessor<T2> B => _access2 ?? (_access2 = new Accessor<T2>(_t2));

        /// <summary>
        /// Gets a read/write access object to the T3 array.
        /// </summary>
        public Accessor<T3> C => _access3 ?? (_access3 = new Accessor<T3>(_t3));

        /// <summary>
        /// Finds an item in the T1 array.
        /// </summary>
        /// <param name="item">An item to compare with.</param>
        /// <returns>The index of the item. If the item is not found, -1 is returned.</returns>
        public int FindT1(T1 item) => FindT1(item, 0);

        /// <summary>
        /// Finds an item in the T1 array.
        /// </summary>
        /// <param name="item">An item to compare with.</param>
        /// <param name="startIndex">The index to start searching in.</param>
        /// <returns>The index of the item. If the item is not found, -1 is returned.</returns>
        public int FindT1(T1 item, int startIndex) => Array.FindIndex(_t1, startIndex, Count - startIndex, element => item.Equals(element));

        /// <summary>
        /// Finds an item in the T2 array.
        /// </summary>
        /// <param name="item">An item to compare with.</param>
        /// <returns>The index of the item. If the item is not found, -1 is returned.</returns>
        public int FindT2(T2 item) => FindT2(item, 0);

        /// <summary>
        /// Finds an item in the T2 array.
        /// </summary>
        /// <param name="item">An item to compare with.</param>
        /// <param name="startIndex">The index to start searching in.</param>
        /// <returns>The index of the item. If the item is not found, -1 is returned.</returns>
        public int FindT2(T2 item, int startIndex) => Array.FindIndex(_t2, startIndex, Count - startIndex, element => item.Equals(element));

        /// <summary>
        /// Finds an item in the T3 array.
        /// </summary>
        /// <param name="item">An item to compare with.</param>
        /// <returns>The index of the item. If the item is not found, -1 is returned.</returns>
        public int FindT3(T3 item) => FindT3(item, 0);

        /// <summary>
        /// Finds an item in the T3 array.
        /// </summary>
        /// <param name="item">An item to compare with.</param>
        /// <param name="startIndex">The index to start searching in.</param>
        /// <returns>The index of the item. If the item is not found, -1 is returned.</returns>
        public int FindT3(T3 item, int startIndex) => Array.FindIndex(_t3, startIndex, Count - startIndex, element => item.Equals(element));

        /// <summary>
        /// Adds a triple of items to the lists.
        /// </summary>
        /// <param name="a">An item for the T1 array.</param>
        /// <param name="b">An item for the T2 array.</param>
        /// <param name="c">An item for the T3 array.</param>
        public void Add(T1 a, T2 b, T3 c)
        {
            // Growing first guarantees slot Count exists in all three arrays.
            if (Capacity < Count + 1)
                BumpCapacity();

            _t1[Count] = a;
            _t2[Count] = b;
            _t3[Count] = c;
            Count++;
        }

        /// <summary>
        /// Removes a triple from the collection.
        /// </summary>
        /// <param name="index">The index of the triple.</param>
        public void Remove(int index)
        {
            if (index < 0 || index >= Count) throw new IndexOutOfRangeException();

            // All three arrays are shifted at the same index so triples stay aligned.
            _t1.Withdraw(index);
            _t2.Withdraw(index);
            _t3.Withdraw(index);

            Count--;
        }

        /// <summary>
        /// Clears the arrays, but keeps the underlying capacity.
        /// </summary>
        public void Clear() => Count = 0;

        /// <summary>
        /// Trims excess capacity.
        /// </summary>
        public void TrimExcess()
        {
            if (Count == Capacity) return;

            // Resizing allocates new arrays, so the cached accessors are dropped and rebuilt on next use.
            Array.Resize(ref _t1, Count);
            Array.Resize(ref _t2, Count);
            Array.Resize(ref _t3, Count);
            _access1 = null;
            _access2 = null;
            _access3 = null;
        }
    }
}
