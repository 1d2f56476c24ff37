/*
 * Ways to shorten a string to fit; UiName and UiInfo attributes give each value a display name and
 * a description.
 */
using Grasshopper2.UI;

namespace Grasshopper2.Extensions
{
  public enum TrimmingMethod
  {
    [UiName("Trim Start")]
    [UiInfo("Characters are removed from the start of a string.")]
    TrimStart,

    [UiName("Trim End")]
    [UiInfo("Characters are removed from the end of a string.")]
    TrimEnd,

    [UiName("Trim Middle")]
    [UiInfo("Characters are removed from the middle of a string.")]
    TrimMiddle,

    [UiName("Ellipsis Start")]
    [UiInfo("Characters are removed from start of a string and an ellipsis symbol is inserted.")]
    EllipsisStart,

    [UiName("Ellipsis End")]
    [UiInfo("Characters are removed from the end of a string and an ellipsis symbol is inserted.")]
    EllipsisEnd,

    [UiName("Ellipsis Middle")]
    [UiInfo("Characters are removed from the middle of a string and an ellipsis symbol is inserted.")]
    EllipsisMiddle,

    /// <summary>
    /// The Quote values insert a bracketed ellipsis and, unlike the Trim and Ellipsis groups, have
    /// no middle variant.
    /// </summary>
    [UiName("Quote Start")]
    [UiInfo("Characters are removed from the start of a string and a […] is inserted.")]
    QuoteEllipsisStart,

    [UiName("Quote End")]
    [UiInfo("Characters are removed from the end of a string and a […] is inserted.")]
    QuoteEllipsisEnd,
  }
}
