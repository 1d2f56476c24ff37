using Eto.Drawing;

namespace Grasshopper2.DocumentationEditor
{
	/// <summary>
	/// Screen bounds of one drawn word and the inclusive range of source characters it covers.
	/// </summary>
	internal sealed class TextElementBounds
	{
		// Bounds of the text element itself.
		public RectangleF Bounds { get; }

		// First element of the hover interval.
		public int First { get; }

		// Last element of the hover interval.
		public int Last { get; }

		public TextElementBounds(RectangleF bounds, int first, int last)
		{
			Bounds = bounds;
			First = first;
			Last = last;
		}
	}
}
