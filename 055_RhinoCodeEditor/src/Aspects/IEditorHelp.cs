/*
 * Extends the help aspect with search and tab texts, a card, a per-item menu lookup, settable
 * tip-dot and legacy-library toggle commands, an Eto tree and a settable editor commands
 * reference.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Aspects
{
  public interface IEditorHelp
    : IHelpAspect
  {
    string SearchPlaceholder { get; }
    string TabHelpTitle { get; }
    IEditorAspectCard Card { get; }
    /// <summary>
    /// This follows the try pattern: it returns whether a group menu exists for the help item and
    /// passes the menu out through menu.
    /// </summary>
    bool TryGetMenu(IHelpItem item, out IGroupMenu menu);
    IToggleCommand ToggleTipDotsCommand { get; set; }
    IToggleCommand ToggleLegacyLibrariesCommand { get; set; }
    TreeGridItemCollection Tree { get; }
    IEditorCommands Commands { get; set; }
  }
}
