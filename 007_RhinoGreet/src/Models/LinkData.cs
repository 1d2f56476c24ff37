/*
 * Holds a link's label, address and tooltip, with null arguments stored as empty strings.
 */
namespace RhinoGreet.Models
{
	internal class LinkData
	{
		public string Label { get; }
		public string Url { get; }
		public string ToolTip { get; }

		public LinkData(string label, string url, string toolTip)
		{
			Label = label ?? string.Empty;
			Url = url ?? string.Empty;
			ToolTip = toolTip ?? string.Empty;
		}
	}
}
