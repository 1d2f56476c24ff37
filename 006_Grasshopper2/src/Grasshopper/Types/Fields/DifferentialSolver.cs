/*
 * Selects the step integrator for fields, and each value carries a UI name, info text and tint.
 * The numbers 0 to 3 sit one below each solver's order, as Euler is first order and RungeKutta4
 * fourth.
 */
using System;

using Grasshopper.UI;

namespace Grasshopper.Types.Fields
{
	public enum DifferentialSolver
    {
		[UiInfo("Single step solver. Fast, but inaccurate.")]
		[UiTint("Gray 9")]
		Euler = 0,
		
		[UiName("Runge-Kutta 2")]
		[UiInfo("Second order Runge-Kutta solver. Requires two samples per step.")]
		[UiTint("Lime 9")]
		RungeKutta2 = 1,
		
		[UiName("Runge-Kutta 3")]
		[UiInfo("Third order Runge-Kutta solver. Requires three samples per step.")]
		[UiTint("Lime 8")]
		RungeKutta3 = 2,
		
		[UiName("Runge-Kutta 4")]
		[UiInfo("Fourth order Runge-Kutta solver. Requires four samples per step.")]
		[UiTint("Lime 7")]
		RungeKutta4 = 3
    }
}
