/*
 * Two ways of averaging angles on the circle: an intrinsic mean based on arc lengths and an
 * extrinsic mean projected back to the circle.
 */
using GrasshopperIO;
using Grasshopper2.UI;

namespace MathsComponents.Trigonometry
{
  public enum AngleMeanMethod
  {
    [UiInfo("The intrinsic mean minimises the sum of the squared arc lengths between angles on the circle.")]
    Intrinsic,
    [UiInfo("The extrinsic mean averages the points on the circle associated with the angles, and then projects it back to the circle.")]
    Extrinsic,
  }
}
