/*
 * Chooses whether stair landings stretch to keep exact step depth, or steps flex instead.
 */
using Grasshopper.UI;

namespace Grasshopper.Types.Shapes
{
	public enum FlightFill
	{
		[UiInfo("Landings are extended so that steps on flights may be the exact specified depth.")] Exact,
		[UiInfo("Steps on flights are stretched or squeezed from the specified depth.")] Approximate,
	}
}
