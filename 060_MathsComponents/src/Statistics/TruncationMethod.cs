/*
 * Ways of discarding outlying values from a collection: fixed percentile or fraction cuts from
 * both ends, or distance tests around the middle half, the mean or the median.
 */
using GrasshopperIO;
using Grasshopper2.UI;

namespace MathsComponents.Statistics
{
  public enum TruncationMethod
  {
    [UiInfo("Removes the n% most extreme values from both ends of the collection."), UiTint("Gray4")]
    Percentile,
    [UiInfo("Removes values that sit unusually far from the middle half of the collection."), UiTint("Violet4")]
    Tukey,
    [UiName("Z-Score Mean"), UiInfo("Removes values that lie more than 'x' standard deviations away from the mean."), UiTint("Blue4")]
    ZScoreMean,
    [UiName("Z-Score Median"), UiInfo("Removes values that lie more than 'x' standard deviations away from the median."), UiTint("Cyan4")]
    ZScoreMedian,
    /// <summary>
    /// Unlike the other members, Grubbs removes one value at a time and rechecks the remainder
    /// after each removal.
    /// </summary>
    [UiInfo("Iteratively remove the most extreme value until the remainder falls within the constraints."), UiTint("Lime4")]
    Grubbs,
    [UiInfo("Removes a fixed fraction of the items from both ends of the sorted collection."), UiTint("Orange4")]
    Trim,
  }
}
