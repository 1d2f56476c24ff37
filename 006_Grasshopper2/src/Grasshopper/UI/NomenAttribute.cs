/*
 * Attribute carrying a Nomen built from a name and info, plus optionally a category (stored as
 * chapter), a section, and a tier (stored as slot). Every constructor shown passes Rank.Normal.
 */
using System;
using System.Linq;

using GrasshopperIO;
using Grasshopper.Extensions;
using Eto.Forms;
using Eto.Drawing;
using Grasshopper.UI.Slider;

namespace Grasshopper.UI
{
  [AttributeUsage(AttributeTargets.All)]
  public sealed class NomenAttribute : Attribute
  {
    public NomenAttribute(string name, string info)
    : this(new Nomen(name, info, chapter: null, section: null, slot: 0, rank: Rank.Normal, sortKey: null))
    { }

    public NomenAttribute(string name, string info, string category, string section)
    : this(new Nomen(name, info, category, section, slot: 0, rank: Rank.Normal, sortKey: null))
    { }

    /// <summary>
    /// Here the name may be "display|key", split at the first bar: "Add|001" gives name "Add" and
    /// sort key "001". Without a bar the key is null, so SortKey falls back to the name.
    /// </summary>
    public NomenAttribute(string name, string info, string category, string section, int tier)
      : this(new Nomen(CompoundToName(name), info, category, section, tier, Rank.Normal, CompoundToKey(name)))
    { }

    private static string CompoundToName(string compound)
    {
      int index = compound.IndexOf('|');
      if (index < 0)
        return compound;
      return compound.Substring(0, index);
    }

    private static string CompoundToKey(string compound)
    {
      int index = compound.IndexOf('|');
      if (index < 0)
        return null;
      return compound.Substring(index + 1);
    }

    private NomenAttribute(Nomen nomen)
    {
      if (nomen == null)
        nomen = new Nomen(name: null, info: null);
      Nomen = nomen;
    }

    public Nomen Nomen { get; }
  }
}
