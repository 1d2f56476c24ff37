/*
 * Options for choosing one interval from a collection. Going by each member's info text, the first
 * four and the last two depend on the number being looked up, while the four start and end members
 * rank intervals by one limit alone.
 */
using GrasshopperIO;
using Grasshopper2.UI;

namespace MathsComponents.Intervals
{
  public enum IntervalSearch
  {
    /// <summary>
    /// No member has an explicit value, so First is 0 and Outermost is 9, and inserting a member
    /// shifts the value of every later one.
    /// </summary>
    [UiInfo("Return the first interval which contains the number."), UiTint("Gray 7")] First,
    [UiInfo("Return the last interval which contains the number."), UiTint("Gray 6")] Last,
    [UiInfo("Return the shortest interval which contains the number."), UiTint("Blue 8")] Shortest,
    [UiInfo("Return the longest interval which contains the number."), UiTint("Blue 7")] Longest,
    [UiName("Earliest Start"), UiInfo("Return the interval which starts the earliest."), UiTint("Lime 8")] EarliestStart,
    [UiName("Latest Start"), UiInfo("Return the interval which starts the latest."), UiTint("Lime 7")] LatestStart,
    [UiName("Earliest End"), UiInfo("Return the interval which ends the earliest."), UiTint("Lime 8")] EarliestEnd,
    [UiName("Latest End"), UiInfo("Return the interval which ends the latest."), UiTint("Lime 7")] LatestEnd,
    [UiInfo("Return the interval whose middle is closest to the number."), UiTint("Yellow 9")] Innermost,
    [UiInfo("Return the interval whose limits are closest to the number."), UiTint("Yellow 8")] Outermost,
  }
}
