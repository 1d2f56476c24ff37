/*
 * Event data holding a required search string and solution, plus an optional document object; Tree
 * is the only settable member and starts out null.
 */
using System;
using Grasshopper2.Data;

namespace Grasshopper2.Doc
{
	public sealed class ResolveGlobalEventArgs : EventArgs
	{
		public ResolveGlobalEventArgs(string search, Solution solution, IDocumentObject obj = null)
		{
			Search = search ?? throw new ArgumentNullException(nameof(search));
			Solution = solution ?? throw new ArgumentNullException(nameof(solution));
			Object = obj;
		}

		public string Search { get; }
		public Solution Solution { get; }
		public IDocumentObject Object { get; }

		public ITree Tree { get; set; }
	}
}
