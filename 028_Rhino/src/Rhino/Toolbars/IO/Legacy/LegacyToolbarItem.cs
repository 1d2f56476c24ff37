/*
 * Describes one button of a legacy toolbar: its display options, localized name, left- and
 * right-click macro references and an optional LegacyLink. LegacyLink carries its own id, style
 * and name. LegacyLink.None yields a new unlinked instance on each read.
 */
using System;

namespace Rhino.Toolbars.IO.Legacy
{
  internal class LegacyToolbarItem : ILegacyToolbarElement, ILegacyGuid, ILegacyLocalisedText
  {

    public bool Modified { get; set; }
    public bool DisplayStyleFromParent { get; set; }
    public LegacyItemDisplayStyle DisplayStyle { get; set; }
    public LegacyButtonDisplayMode DisplayMode { get; set; }
    public LegacyButtonStyle ButtonStyle { get; set; }
    public LegacyXmlFilePlatform Platforms { get; set; }
    public override string ToString()
    {
      if (!Name.IsEmpty())
        return Name.ToString();
      // With no name, the result is "Reference", followed by " Lm" and/or " Rm" for each macro
      // whose IsEmpty returns true. With both macros empty it reads "Reference Lm Rm".
      var s = "Reference";
      if (LeftMacro.IsEmpty())
        s += " Lm";
      if (RightMacro.IsEmpty())
        s += " Rm";
      return s;
    }

    public Guid Id { get; set; } = Guid.Empty;
    public Guid SourceGuid { get; set; } = Guid.Empty;
    /// <summary>
    /// Assigned from Guid.Empty, which relies on a conversion from Guid defined on
    /// LegacyRefResource.
    /// </summary>
    public LegacyRefResource<LegacyToolbarMacro> LeftMacro { get; set; } = System.Guid.Empty;

    public LegacyRefResource<LegacyToolbarMacro> RightMacro { get; set; } = System.Guid.Empty;
    public LegacyLocaleText Name { get; set; } = LegacyLocaleText.Default;
    /// <summary>
    /// None builds a new object per read, so items never share one link instance.
    /// </summary>
    public LegacyLink Link { get; set; } = LegacyLink.None;
  }


  internal class LegacyLink : ILegacyToolbarElement, ILegacyGuid, ILegacyLocalisedText
  {
    public bool Modified { get; set; }

    public Guid Id { get; set; }
    public LegacyLinkStyle Style { get; set; }
    public static LegacyLink None => new LegacyLink();
    /// <summary>
    /// Only Style decides the text: None gives "No Link", and any other style gives "Linked".
    /// </summary>
    public override string ToString() => Style == LegacyLinkStyle.None ? "No Link" : "Linked";
    public Guid SourceGuid { get; set; } = Guid.Empty;
    public LegacyLocaleText Name { get; set; } = LegacyLocaleText.Default;
    public bool IsEmpty() => true;
  }
}
