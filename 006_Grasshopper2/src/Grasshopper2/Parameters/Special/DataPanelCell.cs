/*
 * One row entry of a panel column: its display proxy, its height in units and a pixel offset that
 * changes with scrolling.
 */
using Grasshopper2.Types.Assistant;

namespace Grasshopper2.Parameters.Special;

internal sealed class DataPanelCell
{
	internal DataPanelCell(IValueDisplay proxy)
	{
		Proxy = proxy;
		Height = proxy.Height;
	}

	internal IValueDisplay Proxy { get; }
	internal float Offset { get; set; }
	internal DisplayHeight Height { get; set; }
}
