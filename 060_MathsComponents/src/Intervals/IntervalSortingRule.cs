/*
 * Rules for ordering a collection of intervals. Apart from None, each member pairs a primary key
 * (start, length, end or middle) with a secondary key that breaks ties.
 */
using GrasshopperIO;
using Grasshopper2.UI;

namespace MathsComponents.Intervals
{
  public enum IntervalSortingRule
  {
    /// <summary>
    /// None keeps the input order. All the other members sort lengths increasing wherever length is
    /// used as a key.
    /// </summary>
    [UiInfo("Original order is retained."), UiTint("Gray 9")] None,

    [UiName("Start, Length"), UiInfo("First sort by start value, then by increasing length."), UiTint("Green 9")]
    FirstStartThenLength,
    [UiName("Start, End"), UiInfo("First sort by start value, then by end value."), UiTint("Green 8")]
    FirstStartThenEnd,

    [UiName("Length, Start"), UiInfo("First sort by increasing length, then by start value."), UiTint("Blue 9")]
    FirstLengthThenStart,
    [UiName("Length, End"), UiInfo("First sort by increasing length, then by end value."), UiTint("Blue 8")]
    FirstLengthThenEnd,

    [UiName("End, Length"), UiInfo("First sort by end value, then by increasing length."), UiTint("Yellow 9")]
    FirstEndThenStart,
    [UiName("End, Start"), UiInfo("First sort by end value, then by start value."), UiTint("Yellow 8")]
    FirstEndThenLength,

    [UiName("Middle, Length"), UiInfo("First sort by middle value, then by increasing length."), UiTint("Pink 8")]
    FirstMiddleThenLength,
  }
}
