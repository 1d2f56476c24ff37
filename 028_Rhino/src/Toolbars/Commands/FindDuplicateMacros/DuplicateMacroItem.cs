/*
 * Pairs a macro with a Keep flag for duplicate-macro handling.
 */
namespace Toolbars.Commands.FindDuplicateMacros
{
  class DuplicateMacroItem
  {
    public DuplicateMacroItem(Macro m) { Macro = m; }
    public Macro Macro { get; private set; }
    public bool Keep { get; set; }
  }
}
