using Rhino.Toolbars.IO;
using Rhino.Toolbars.IO.Legacy;
using Rhino.Toolbars.IO.Structures;

namespace Rhino.Toolbars
{
  internal partial class Translation
  {
    /// <summary>
    /// A legacy button becomes an item with its name and one icon that holds its left and right
    /// macros.
    /// </summary>
    public static ToolbarItem Translate(LegacyToolbarItem legacyItem)
    {
      var item = new ToolbarItem(legacyItem.Id) { Name = legacyItem.Name.FromLegacy() };
      item.TryAdd(new ToolbarIcon { Left = Translate(legacyItem.LeftMacro), Right = Translate(legacyItem.RightMacro) });
      return item;
    }

    /// <summary>
    /// An empty reference gives no macro; a reference that was never resolved keeps only its id.
    /// </summary>
    static ToolbarMacro Translate(LegacyRefResource<LegacyToolbarMacro> reference)
    {
      if (reference == null || reference.IsEmpty())
        return null;
      var macro = reference.Value;
      if (macro == null)
        return new ToolbarMacro(reference.Id);
      return new ToolbarMacro(macro.Id)
      {
        Script = macro.Script,
        Name = macro.Name.FromLegacy(),
        ButtonText = macro.ButtonText.FromLegacy(),
        MenuText = macro.MenuText.FromLegacy(),
        HelpText = macro.HelpText.FromLegacy(),
        TooltipText = macro.ToolTip.FromLegacy(),
      };
    }
  }
}
