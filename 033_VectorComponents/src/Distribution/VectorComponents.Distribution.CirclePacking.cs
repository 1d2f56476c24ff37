/*
 * Lists the circle-packing layouts a component can offer. Each layout carries a display name, a
 * tooltip and an interface tint. The integer values are set explicitly, so any code that stores or
 * casts them depends on these exact numbers.
 */
using Grasshopper2.UI;

namespace VectorComponents.Distribution
{
  public enum CirclePacking
  {
    [UiName("Fib. Spiral")]
    [UiInfo("Circles of varying radii are placed along a Fibonacci spiral pattern.")]
    [UiTint("Grape7")]
    Fibonacci = 0,
    [UiName("Fib. Stacked")]
    [UiInfo("Circles with constant radii are placed based on Fibonacci, but then stacked radially.")]
    [UiTint("Pink7")]
    Stacked = 1,
    [UiName("Square")]
    [UiInfo("Circles with constant radii are placed on a square grid pattern.")]
    [UiTint("Blue7")]
    Square = 2,
    [UiName("Hexagonal")]
    [UiInfo("Circles with constant radii are placed on a hexagonal grid pattern.")]
    [UiTint("Cyan7")]
    Hexagonal = 3,
    [UiName("Octagonal")]
    [UiInfo("Circles with two different radii are placed on an octagonal grid pattern.")]
    [UiTint("Teal7")]
    Octagonal = 4,
  }
}
