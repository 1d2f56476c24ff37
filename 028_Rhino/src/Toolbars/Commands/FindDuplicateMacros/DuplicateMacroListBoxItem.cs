/*
 * Holds a key and its list of macros; ToString returns the key, so a list box shows it as the item
 * text.
 */
using System.Collections.Generic;
using Toolbars;

namespace Toolbars.Commands.FindDuplicateMacros
{
  class DuplicateMacroListBoxItem
  {
    public DuplicateMacroListBoxItem(string key, List<Macro> macros) { Key = key; Macros = macros; }
    public override string ToString() { return Key; }
    public List<Macro> Macros { get; private set; }
    public string Key { get; private set; }
  }
}
