/*
 * GripState has no access modifier, so it is internal to this assembly: Active, Inactive,
 * Ambiguous.
 */
namespace Grasshopper.UI.Slider
{
  enum GripState
  {
    Active,
    Inactive,
    Ambiguous
  }
}
