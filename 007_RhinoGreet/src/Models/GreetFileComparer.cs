/*
 * Base for sorting GreetFile lists. TryCompare settles nulls, preferred files and pinned files
 * first and returns false on a tie, leaving the subclass's Compare to order the rest.
 */
using System.Collections.Generic;

namespace RhinoGreet.Models
{
	internal abstract class GreetFileComparer : IComparer<GreetFile>
	{
		public abstract int Compare(GreetFile? l, GreetFile? r);

		protected static bool TryCompare(GreetFile? l, GreetFile? r, out int compare)
		{
			// Null sorts first; if both are null, the left one still counts as smaller.
			if (l is null)
			{
				compare = -1;
				return true;
			}
			if (r is null)
			{
				compare = 1;
				return true;
			}
			if (l.IsPreferred && !r.IsPreferred)
			{
				compare = -1;
				return true;
			}
			if (!l.IsPreferred && r.IsPreferred)
			{
				compare = 1;
				return true;
			}
			if (l.IsPinned && !r.IsPinned)
			{
				compare = -1;
				return true;
			}
			if (!l.IsPinned && r.IsPinned)
			{
				compare = 1;
				return true;
			}
			compare = 0;
			return false;
		}
	}
}
