/*
 * Lists seven vertical anchors for placing text against a plane's X-axis, ordered from the top of
 * the text's bounding box down to its bottom; each member carries a UiName label, a UiInfo
 * description and a UiTint colour name.
 */
using System;
using Grasshopper2.UI;
using Grasshopper2.Types;
using Grasshopper2.Parameters;
using Eto.Forms;

namespace DisplayComponents.Colours
{
  /// <summary>Text anchors</summary>
  public enum AlignV
  {
    /// <summary>
    /// Cyan tint numbers rise (2, 4, 6) toward the middle and orange ones fall (6, 4, 2) below it,
    /// so the colour ramp mirrors around Middle.
    /// </summary>
    [UiName("Top Bounds")]
    [UiInfo("Align the top of the text bounding box with the plane X-axis.")]
    [UiTint("Cyan2")]
    Top,

    [UiName("Top Half")]
    [UiInfo("Align the vertical centre of the topmost line with the plane X-axis.")]
    [UiTint("Cyan4")]
    MiddleOfTop,

    [UiName("Top Baseline")]
    [UiInfo("Align the topmost baseline of the text with the plane X-axis.")]
    [UiTint("Cyan6")]
    BottomOfTop,

    /// <summary>
    /// Middle alone takes a lime tint, marking the centre of the order.
    /// </summary>
    [UiName("Middle")]
    [UiInfo("Align the vertical centre of the text with the plane X-axis.")]
    [UiTint("Lime5")]
    Middle,

    [UiName("Bottom Half")]
    [UiInfo("Align the vertical centre of the bottommost line with the plane X-axis.")]
    [UiTint("Orange6")]
    MiddleOfBottom,

    [UiName("Bottom Baseline")]
    [UiInfo("Align the bottommost baseline of the text with the plane X-axis.")]
    [UiTint("Orange4")]
    Bottom,

    [UiName("Bottom Bounds")]
    [UiInfo("Align the bottom of the bounding box with the plane X-axis.")]
    [UiTint("Orange2")]
    BottomOfBoundingBox,
  }
}
