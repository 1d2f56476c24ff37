/*
 * An immutable piece of text with two indices and a token; a null text is stored as empty. Join
 * concatenates the texts in argument order and ignores the indices.
 */
using System;
using System.Text;

namespace Grasshopper2.Display
{
	[System.Diagnostics.DebuggerDisplay("{ToString()}")]
	internal sealed class Fragment
	{
		public Fragment(string text, int i0, int i1, Token token)
		{
			Index0 = i0;
			Index1 = i1;
			Text = text ?? string.Empty;
			Token = token;
		}

		public int Index0 { get; }
		public int Index1 { get; }
		public string Text { get; }
		public Token Token { get; }

		/// <summary>
		/// Spaces are shown as middle dots so whitespace is visible in the debugger.
		/// </summary>
		public override string ToString() => $"{Text.Replace(" ", "·")}  ({Token})";
		
		public static string Join(params Fragment[] fragments)
		{
			var b = new StringBuilder();
			foreach (var f in fragments)
				b.Append(f.Text);
			return b.ToString();
		}
	}
}
