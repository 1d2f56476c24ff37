/*
 * Menu data read from legacy files. LegacyMenuElement supplies the shared identity, modified flag
 * and localized name. LegacyMenu keeps an ordered list of LegacyMenuItem entries that can be read
 * by anyone but is only grown through TryAdd. LegacyMenuItem refers to macros through
 * LegacyRefResource values.
 */
using System;
using System.Collections.Generic;


namespace Rhino.Toolbars.IO.Legacy
{
  internal class LegacyMenuElement : ILegacyToolbarElement, ILegacyLocalisedText
  {
    public bool Modified { get; set; }
    public LegacyLocaleText Name { get; set; } = LegacyLocaleText.Default;
    public Guid Id { get; set; } = Guid.Empty;
    public Guid SourceGuid { get; set; } = Guid.Empty;
    public string ExtendRhinoMenu { get; set; } = string.Empty;
  }

  internal class LegacyMenu : LegacyMenuElement
  {
    public LegacyMenu Menu { get; set; }
    public LegacyXmlFilePlatform Platforms { get; set; }
    /// <summary>
    /// Private so additions go through TryAdd; Children exposes this same list read-only and so
    /// reflects later additions.
    /// </summary>
    private List<LegacyMenuItem> Items { get; set; } = new List<LegacyMenuItem>();
    public IReadOnlyList<LegacyMenuItem> Children => Items;
    /// <summary>
    /// Rejects null and returns false; any other item, a repeated one included, is appended in
    /// order and returns true.
    /// </summary>
    public bool TryAdd(LegacyMenuItem item)
    {
      if (item is null)
        return false;
      Items.Add(item);
      return true;
    }
  }
  internal class LegacyMenuItem : LegacyMenuElement
  {
    public LegacyRefResource<LegacyToolbarMacro> Macro { get; set; } = LegacyRefResource<LegacyToolbarMacro>.None;
    public LegacyRefResource<LegacyToolbarMacro> MacroLib { get; set; } = LegacyRefResource<LegacyToolbarMacro>.None;
    public LegacyToolbarMenuItemType ItemType { get; set; }
    public LegacyXmlFilePlatform Platforms { get; set; }
  }
}
