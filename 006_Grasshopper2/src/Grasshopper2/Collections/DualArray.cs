using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Extensions;

namespace Grasshopper2.Collections
{
    /// <summary>
    /// Represents a class that manages two arrays that contain synchronized values. An item in the A array corresponds to an item in the B array.
    /// </summary>
    /// <typeparam name="T1">The value type of the A array.</typeparam>
    /// <typeparam name="T2">The value type of the B array.</typeparam>
    public class DualArray<T1, T2>
    {
        private T1[] _t1;
        private T2[] _t2;
        private Accessor<T1> _access1;
        private Accessor<T2> _access2;

        /// <summary>
        /// Initializes a new instance of the <see cref="DualArray{T1,T2}"/> class.
        /// </summary>
        public DualArray()
        {
            Count = 0;
            // The default constructor starts with room for four pairs.
            _t1 = new T1[4];
            _t2 = new T2[4];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DualArray{T1,T2}"/> class.
        /// </summary>
        /// <param name="a">Item to initialize the A array with.</param>
        /// <param name="b">Item to initialize the B array with.</param>
        public DualArray(T1 a, T2 b)
        {
            Count = 1;
            // This starts with exactly one slot, so the next Add immediately grows the arrays.
            _t1 = new[] { a };
            _t2 = new[] { b };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DualArray{T1,T2}"/> class.
        /// </summary>
        /// <param name="capacity">The initial capacity of the arrays.</param>
        public DualArray(int capacity)
        {
            if (capacity < 0) throw new ArgumentException("capacity must be larger than or equal to zero.");

            Count = 0;
            _t1 = new T1[capacity];
            _t2 = new T2[capacity];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DualArray{T1,T2}"/> class.
        /// </summary>
        /// <param name="aItems">Items to initialize the A array with.</param>
        /// <param name="bItems">Items to initialize the B array with.</param>
        public DualArray(IEnumerable<T1> aItems, IEnumerable<T2> bItems)
        {
            _t1 = aItems.ToArray();
            _t2 = bItems.ToArray();

            // Both inputs are fully materialized before the length check, so mismatched sequences
            // are still enumerated once each.
            if (_t1.Length != _t2.Length) throw new ArgumentException("T1 and T2 collections must have the same size.");

            Count = _t1.Length;
        }

        /// <summary>
        /// Gets the number of items in the two lists.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Gets the total capacity of the two lists. This is always larger than or equal to <see cref="Count"/>.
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

            // Resize allocates new arrays, so cached accessors would still point at the old ones;
            // clearing them makes A and B rebuild on next use.
            _access1 = null;
            _access2 = null;
        }

        void BumpCapacity()
        {
            // No matter what, we need to grow the array.
            var c = (long)Capacity;
            // Growth is four times the current capacity, clamped to 100..100000 extra slots;
            // capacity 10 grows to 110, capacity 50000 grows to 150000.
            var inc = 4 * c;
            inc = Math.Max(inc, 100L);
            inc = Math.Min(inc, 100000L);

            c += inc;
            // The computation is done in long so the sum cannot overflow before being clamped
            // below int.MaxValue.
            if (c >= int.MaxValue)
                c = (long)int.MaxValue - 1;

            EnsureCapacity((int)c);
        }


        /// <summary>
        /// Gets an enumeration of items in the A array.
        /// </summary>
        /// <returns>An enumeration of items.</returns>
        public IEnumerable<T1> AItems
        {
            get
            {
                for (var i = 0; i < Count; i++)
                    yield return _t1[i];
            }
        }

        /// <summary>
        /// Gets an enumeration of items in the B array.
        /// </summary>
        /// <returns>An enumeration of items.</returns>
        public IEnumerable<T2> BItems
        {
            get
            {
                for (var i = 0; i < Count; i++)
                    yield return _t2[i];
            }
        }

        /// <summary>
        /// Converts the contents of the A array into an array.
        /// </summary>
        /// <returns>An array with size equal to <see cref="Count"/>.</returns>
        public T1[] ToAArray()
        {
            var answer = new T1[Count];

            // Only the first Count slots are copied; slots beyond Count may still hold stale
            // values after Remove or Clear.
            Array.Copy(_t1, answer, Count);

            return answer;
        }

        /// <summary>
        /// Converts the contents of the B array into an array.
        /// </summary>
        /// <returns>An array with size equal to <see cref="Count"/>.</returns>
        public T2[] ToBArray()
        {
            var answer = new T2[Count];

            Array.Copy(_t2, answer, Count);

            return answer;
        }

        /// <summary>
        /// Gets a read/write access object to one of the arrays.
        /// </summary>
        public Accessor<T1> A => _access1 ?? (_access1 = new Accessor<T1>(_t1));

        /// <summary>
        /// Gets a read/write access object to one of the arrays.
        /// </summary>
        public Accessor<T2> B => _access2 ?? (_access2 = new Accessor<T2>(_t2));

        /// <summary>
        /// Finds an item in the A array.
        /// </summary>
        /// <param name="item">An item to compare with.</param>
        /// <returns>The index of the item. If the item is not found, -1 is returned.</returns>
        public int FindA(T1 item) => FindA(item, 0);

        /// <summary>
        /// Finds an item in the A array.
        /// </summary>
        /// <param name="item">An item to compare with.</param>
        /// <param name="startIndex">The index to start searching in.</param>
        /// <returns>The index of the item. If the item is not found, -1 is returned.</returns>
        public int FindA(T1 item, int startIndex) => Array.FindIndex(_t1, startIndex, Count - startIndex, element => item.Equals(element));

        /// <summary>
        /// Finds an item in the B array.
        /// </summary>
        /// <param name="item">An item to compare with.</param>
        /// <returns>The index of the item. If the item is not found, -1 is returned.</returns>
        public int FindB(T2 item) => FindB(item, 0);

        /// <summary>
        /// Finds an item in the B array.
        /// </summary>
        /// <param name="item">An item to compare with.</param>
        /// <param name="startIndex">The index to start searching in.</param>
        /// <returns>The index of the item. If the item is not found, -1 is returned.</returns>
        public int FindB(T2 item, int startIndex) => Array.FindIndex(_t2, startIndex, Count - startIndex, element => item.Equals(element));

        /// <summary>
        /// Tests whether an item exists in the A array.
        /// </summary>
        /// <param name="item">An item to compare with.</param>
        /// <returns>True if the item is found, false is it cannot be found.</returns>
        public bool ContainsA(T1 item)
        {
            for (var i = 0; i < Count; i++)
            {
                // The default equality comparer handles null elements of reference types.
                if (EqualityComparer<T1>.Default.Equals(_t1[i], item)) return true;
            }
            return false;
        }

        /// <summary>
        /// Tests whether an item exists in the B array.
        /// </summary>
        /// <param name="item">An item to compare with.</param>
        /// <returns>True if the item is found, false is it cannot be found.</returns>
        public bool ContainsB(T2 item)
        {
            for (var i = 0; i < Count; i++)
            {
                if (EqualityComparer<T2>.Default.Equals(_t2[i], item)) return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a pair of items to the lists.
        /// </summary>
        /// <param name="a">An item for the A array.</param>
        /// <param name="b">An item for the B array.</param>
        public void Add(T1 a, T2 b)
        {
            // Growing before writing guarantees slot Count exists in both arrays.
            if (Capacity < Count + 1)
                BumpCapacity();

            _t1[Count] = a;
            _t2[Count] = b;
            Count++;
        }

        /// <summary>
        /// Inserts a pair of items at a certain location in the lists.
        /// </summary>
        /// <param name="index">The index in the list.</param>
        /// <param name="a">An item for the A array.</param>
        /// <param name="b">An item for the B array.</param>
        public void Insert(int index, T1 a, T2 b)
        {
            // Index equal to Count is allowed and appends at the end.
            if (index < 0 || index > Count) throw new IndexOutOfRangeException();

            if (Capacity < Count + 1)
                BumpCapacity();

            _t1.Inject(index, a);
            _t2.Inject(index, b);
            Count++;
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="index">The index of the item.</param>
        public void Remove(int index)
        {
            if (index < 0 || index >= Count) throw new IndexOutOfRangeException();

            // Both arrays are shifted at the same index so pairs stay aligned.
            _t1.Withdraw(index);
            _t2.Withdraw(index);

            Count--;
        }

        /// <summary>
        /// Replaces an entry in the list.
        /// </summary>
        /// <param name="index">The index in the list.</param>
        /// <param name="newA">The new A value.</param>
        /// <param name="newB">The new B value.</param>
        public void Replace(int index, T1 newA, T2 newB)
        {
            if (index < 0 || index >= Count) throw new IndexOutOfRangeException();

            _t1[index] = newA;
            _t2[index] = newB;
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

            // Resizing creates new arrays, so the cached accessors are cleared and rebuilt on
            // next use.
            Array.Resize(ref _t1, Count);
            Array.Resize(ref _t2, Count);
            _access1 = null;
            _access2 = null;
        }
    }
}
