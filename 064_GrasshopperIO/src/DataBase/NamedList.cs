/*
 * Keeps items in one array and their names, taken from the getName delegate, in a parallel array,
 * and sorts both together only when order is needed. Add, AddRange and Replace just mark the list
 * dirty; Clean sorts by name on the next indexed read, search, removal or enumeration, and throws
 * if two entries share a name. Lookups then binary-search the name array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace GrasshopperIO.DataBase
{
	[DebuggerDisplay("items:{Count}")]
	public class NamedList<T>
	{
		/// <summary>
		/// Set when names may be unsorted, so positions do not yet match name order.
		/// </summary>
		private bool _dirty;
		private T[] _arrayT;
		private Name[] _arrayN;
		private readonly Func<T, Name> _getName;

		public NamedList(Func<T, Name> getName)
		{
			_getName = getName ?? throw new ArgumentNullException(nameof(getName));
			Count = 0;
			_arrayT = new T[4];
			_arrayN = new Name[4];
		}

		public int Count { get; private set; }
		private int Capacity { get { return _arrayN.Length; } }

		public T this[int index]
		{
			get
			{
				// After Clean, the index refers to name-sorted order, not insertion order.
				if (index >= Count)
					throw new IndexOutOfRangeException();

				Clean();
				return _arrayT[index];
			}
		}
		public T this[Name name]
		{
			get
			{
				if (TryFind(name, out T instance))
					return instance;

				return default(T);
			}
		}

		private void Clean()
		{
			if (!_dirty)
				return;

			Array.Sort(_arrayN, _arrayT, 0, Count);

			// Sorting puts equal names side by side, so checking neighbours finds every duplicate;
			// the throw leaves _dirty set, so later lookups throw again.
			for (int i = Count - 1; i > 0; i--)
				if (_arrayN[i].Equals(_arrayN[i - 1]))
					throw new Exception(string.Format("The '{0}' key was added to this named set more than once.", _arrayN[i]));

			_dirty = false;
		}

		public void Add(T instance)
		{
			if (Count == Capacity)
			{
				// Grows by twice the current size, with that size capped at 4096: 4 becomes 12 and
				// 12 becomes 36, and past 4096 each step adds 8192.
				int newCapacity = Capacity + Math.Min(4096, Capacity) * 2;
				Array.Resize(ref _arrayT, newCapacity);
				Array.Resize(ref _arrayN, newCapacity);
			}

			_arrayT[Count] = instance;
			_arrayN[Count] = _getName(instance);
			_dirty = true;
			Count++;
		}
		public void AddRange(List<T> instances)
		{
			// Resize arrays as needed.
			int newCount = Count + instances.Count;

			// Check to see if the arrays need to be resized.
			if (newCount > Capacity)
			{
				// Resizes to exactly the new count, so the next Add has to grow again.
				Array.Resize(ref _arrayN, newCount);
				Array.Resize(ref _arrayT, newCount);
			}

			// Copy elements.
			for (int i = 0; i < instances.Count; i++)
			{
				_arrayT[Count + i] = instances[i];
				_arrayN[Count + i] = _getName(instances[i]);
			}

			// Reset properties.
			_dirty = true;
			Count = newCount;
		}

		public bool Remove(T instance)
		{
			return RemoveName(_getName(instance));
		}
		public bool RemoveName(Name name)
		{
			int id = IndexOf(name);
			if (id < 0) return false;

			// IndexOf has already sorted the arrays, so shifting the tail left keeps the names in
			// order.
			if (id < Count - 1)
			{
				Array.Copy(_arrayT, id + 1, _arrayT, id, Count - id - 1);
				Array.Copy(_arrayN, id + 1, _arrayN, id, Count - id - 1);
			}

			Count--;
			Array.Clear(_arrayT, Count, Capacity - Count);
			Array.Clear(_arrayN, Count, Capacity - Count);
			return true;
		}

		public void Replace(T instance)
		{
			Name name = _getName(instance);
			int id = IndexOf(name);
			if (id < 0)
			{
				// Item is NOT in list, just add it.
				Add(instance);
				return;
			}

			// Item name has alredy been found,
			// We can just copy over the existing reference (Arrays already properly sorted!)
			_arrayT[id] = instance;
			_dirty = true;
		}

		public bool Contains(Name name)
		{
			Clean();
			return Array.BinarySearch(_arrayN, 0, Count, name) >= 0;
		}
		public bool TryFind(Name name, out T instance)
		{
			int id = IndexOf(name);

			// Item has not been found
			if (id < 0)
			{
				instance = default(T);
				return false;
			}

			instance = _arrayT[id];
			return true;
		}

		private int IndexOf(Name name)
		{
			if (Count == 0)
				return -1;

			Clean();
			// BinarySearch returns a negative complement of the insertion point for a missing
			// name, which is clamped to -1.
			return Math.Max(-1, Array.BinarySearch(_arrayN, 0, Count, name));
		}

		public IEnumerable<T> Items
		{
			get
			{
				Clean();
				int max = Count;
				for (int i = 0; i < max; i++)
				{
					yield return _arrayT[i];
				}
			}
		}
	}
}
