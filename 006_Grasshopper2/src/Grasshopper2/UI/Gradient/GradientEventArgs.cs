/*
 * Bundles a gradient control with a before and an after gradient, passing all three unchanged to
 * the base constructor.
 */
using Grasshopper2.Types.Colour;

namespace Grasshopper2.UI.Gradient
{
	public class GradientEventArgs : BeforeAfterEventArgs<GradientControl, Types.Colour.Gradient>
	{
		public GradientEventArgs(GradientControl control, Types.Colour.Gradient before, Types.Colour.Gradient after)
		: base(control, before, after) {}
	}
}
