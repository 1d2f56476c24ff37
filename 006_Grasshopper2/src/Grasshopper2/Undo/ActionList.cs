/*
 * Collects undo actions into a list that becomes a Record. Add drops nulls and duplicates. The +
 * operator joins two lists and hands back an operand itself when the other is empty. ToRecord
 * gives null for an empty list, so an empty list never turns into a Record.
 */
using System.Collections.Generic;

namespace Grasshopper2.Undo
{
	public sealed class ActionList
	{
		private readonly List<Action> _list;

		private ActionList()
		{
			_list = new List<Action>();
		}

		/// <summary>
		/// When one side is null or empty the other side is returned itself, not a copy, so a later
		/// Add on the result changes that operand. Two nulls give null. The joined list keeps
		/// duplicates, because AddRange does not filter.
		/// </summary>
		public static ActionList operator +(ActionList a, ActionList b)
		{
			if (a == null || a.Count == 0)
				return b;

			if (b == null || b.Count == 0)
				return a;

			var list = new ActionList();
			list._list.AddRange(a._list);
			list._list.AddRange(b._list);
			return list;
		}

		/// <summary>
		/// Copies the given actions as they are, without the null and duplicate filtering that Add
		/// applies.
		/// </summary>
		public ActionList(params Action[] actions)
		{
			_list = new List<Action>(actions);
		}

		public ActionList(IEnumerable<Action> actions)
		{
			_list = new List<Action>(actions);
		}

		/// <summary>
		/// Returns a new list on each access, so adding to it never changes a shared instance.
		/// </summary>
		public static ActionList Empty => new ActionList();

		public void Add(Action action)
		{
			if (action == null)
				return;

			// Contains scans the whole list, so each Add costs time in proportion to the list's
			// length.
			if (_list.Contains(action))
				return;

			_list.Add(action);
		}

		public void Add(ActionList list)
		{
			if (list == null)
				return;

			foreach (var action in list.Actions)
				Add(action);
		}

		public int Count => _list.Count;

		public IEnumerable<Action> Actions => _list;

		public Action[] ToArray() => _list.ToArray();

		public Record ToRecord(VerbNoun name)
		{
			if (_list.Count == 0)
				return null;

			return new Record(name, ToArray());
		}
	}
}
