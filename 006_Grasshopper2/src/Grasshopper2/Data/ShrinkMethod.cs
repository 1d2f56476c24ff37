using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Data
{
  /// <summary>
  /// Enumeration of methods that can be used to remove excess items from a data collection.
  /// </summary>
  public enum ShrinkMethod
  {
    /// <summary>
    /// Retain %LIT%most-leading%end-lit% contiguous items.
    /// </summary>
    [UiName("Retain Leading")]
    [UiInfo("Items are removed from the end of the collection.")]
    [UiTint("Teal 8")]
    RetainLeading,

    /// <summary>
    /// Retain %LIT%most-trailing%end-lit% contiguous items.
    /// </summary>
    [UiName("Retain Trailing")]
    [UiInfo("Items are removed from the start of the collection.")]
    [UiTint("Teal 7")]
    RetainTrailing,

    /// <summary>
    /// Retain items at the %LIT%extremes%end-lit% of the collection.
    /// </summary>
    [UiName("Retain Extreme")]
    [UiInfo("Items are removed from the middle of the collection.")]
    [UiTint("Cyan 8")]
    RetainExtreme,

    /// <summary>
    /// Retain items at the %LIT%inner%end-lit% core of the collection.
    /// </summary>
    [UiName("Retain Inner")]
    [UiInfo("Items are removed from the extremes of the collection.")]
    [UiTint("Cyan 7")]
    RetainInner,

    /// <summary>
    /// Boil down the master collection, interpolating values.
    /// </summary>
    [UiName("Interpolate")]
    [UiInfo("Items are removed at regular, but discretised intervals from the collection.")]
    [UiTint("Pink 8")]
    Interpolate
  }
}
