/*
 * Represents one legacy toolbar: display settings, identity, a bitmap reference, a localized name
 * and import source GUIDs. It also keeps an ordered item list that is filled through Add and read
 * by enumerating the toolbar itself. ToString returns the name when one is set, or else a short
 * summary of the contents.
 */
using Eto.Drawing;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Rhino.Toolbars.IO.Legacy
{
  internal class LegacyToolbar : ILegacyToolbarElement, ILegacyGuid, ILegacyLocalisedText, IEnumerable<LegacyToolbarItem>
  {
    public LegacyItemDisplayStyle ItemDisplayStyle { get; set; }
    public Size LastTornOffSize { get; set; }
    public LegacyXmlFilePlatform Platforms { get; set; }

    /// <summary>
    /// Reachable only through Add and the enumerator; insertion order is kept.
    /// </summary>
    private List<LegacyToolbarItem> Items { get; } = new List<LegacyToolbarItem>();
    /// <summary>
    /// Appends without checks, so null or repeated items are kept as given.
    /// </summary>
    internal void Add(LegacyToolbarItem toolbarItem)
    {
      Items.Add(toolbarItem);
    }

    public override string ToString()
    {
      if (!Name.IsEmpty())
        return Name.ToString();
      // Example without a name: 3 items and a 32x32 torn-off size give "Reference 3x  32x32". The
      // double space comes from the trailing space after the count.
      var s = $"Reference";
      if (Items.Count > 0)
        s += $" {Items.Count}x ";
      if (!LastTornOffSize.IsEmpty)
        s += $" {LastTornOffSize.Width}x{LastTornOffSize.Height}";
      if (ItemDisplayStyle != LegacyItemDisplayStyle.None)
        s += $" {ItemDisplayStyle}";
      // Either import GUID being non-empty is enough to mark the summary as imported.
      if (ImportedFromFileGuid != Guid.Empty || ImportedFromItemGuid != Guid.Empty)
        s += " imp";
      return s;
    }
    public Guid Id { get; set; } = Guid.Empty;
    public Guid SourceGuid { get; set; } = Guid.Empty;

    public LegacyRefResource<Bitmap> Bitmap { get; set; } = LegacyRefResource<Bitmap>.None;
    public LegacyLocaleText Name { get; set; } = LegacyLocaleText.Default;

    public Guid ImportedFromFileGuid { get; set; }
    public Guid ImportedFromItemGuid { get; set; }

    public bool Modified { get; set; }
    public System.Collections.Generic.IEnumerator<LegacyToolbarItem> GetEnumerator() => Items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

  }
}
