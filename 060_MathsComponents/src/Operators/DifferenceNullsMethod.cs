/*
 * Choices for forming a difference when an operand is null: pass the null on, use an identity
 * constant, or fall back to an earlier non-null value.
 */
using Grasshopper2.UI;

namespace MathsComponents.Operators
{
  public enum DifferenceNullsMethod
  {
    [UiName("Propagate"), UiInfo("Differences involving null values are null themselves."), UiTint("Orange8")] Propagate,
    [UiName("Identity"), UiInfo("Differences involving null values are identity constants."), UiTint("Yellow8")] Identity,
    [UiName("Skip"), UiInfo("Differences involving null values revert to earlier, non-null values."), UiTint("Lime8")] SkipOver,
  }
}
