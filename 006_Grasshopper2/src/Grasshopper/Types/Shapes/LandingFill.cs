/*
 * Chooses how many steps subdivide a stair landing, and each value has a UI name and info text.
 */
using Grasshopper.UI;

namespace Grasshopper.Types.Shapes
{
	public enum LandingFill
	{
		[UiName("One Step")]
		[UiInfo("Each landing is entirely flat.")]
		OneStep,
		
		[UiName("Two Steps")]
		[UiInfo("Each landing is composed of two steps.")]
		TwoSteps,
		
		[UiName("Many Steps")]
		[UiInfo("Landings are divided into steps in accordance with step depth guides.")]
		ManySteps
	}
}
