/*
 * Holds an SVG-based legacy toolbar icon: light and dark SVG text, a name, identity fields and a
 * list of LegacyRBitmap entries. None returns a new empty icon per call.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;


namespace Rhino.Toolbars.IO.Legacy
{
  internal class LegacyToolbarSvgIcon : ILegacyToolbarIcon
  {
    public static LegacyToolbarSvgIcon None => new LegacyToolbarSvgIcon();
    public bool Modified { get; set; }

    public Guid Id { get; set; } = Guid.Empty;
    public string LightSvg { get; set; } = string.Empty;
    public string DarkSvg { get; set; } = string.Empty;
    public Guid SourceGuid { get; set; } = Guid.Empty;
    public string SvgName { get; set; } = string.Empty;
    public List<LegacyRBitmap> PngBytes { get; set; } = new List<LegacyRBitmap>();
    public override string ToString()
    {
      // Adds one marker for each non-empty SVG variant. With neither variant set the result is
      // "Empty"; otherwise it is "SVG " followed by the markers.
      var tags = string.Empty;
      if (!string.IsNullOrEmpty(LightSvg))
        tags += " ⚪\uFE0F";
      if (!string.IsNullOrEmpty(DarkSvg))
        tags += " ⚫\uFE0F";
      if (!string.IsNullOrEmpty(tags))
        return @"SVG " + tags;
      return @"Empty";
    }
  }
}
