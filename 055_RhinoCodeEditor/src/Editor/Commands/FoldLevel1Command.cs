/*
 * Folds the active script down to its first nesting level by passing level 1 to the model's
 * FoldLevel. When there is no active script, nothing happens.
 */
using System.Threading.Tasks;

using Eto.Forms;

using RhinoCodeEditor.Attributes;

using Rhino.Runtime.Code.Editor;
using Rhino.UI;

#pragma warning disable RCS1194

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
///   Defines a command which folds Level-1 members in the active script.
/// </summary>
[CommandId("editor.foldLevel1")]
sealed class FoldLevel1Command : WithCodeCommand
{
  /// <inheritdoc />
  public override OptionsScope OptionsScope { get; protected set; }

  public FoldLevel1Command()
  {
    Title       = Localization.LocalizeString("Fold Definitions (Level 1)", 661);
    Description = Localization.LocalizeString("Fold script to function and type definitions (Level 1)", 662);
  }

  /// <inheritdoc />
  public override async Task ExecuteWith(RCE rce)
  {
    // The literal 1 is the depth handed to FoldLevel, matching the Level 1 in the title.
    if (rce.GetModel().Codes.Current?.Code is { } code)
      await rce.GetModel().Codes.FoldLevel(code, 1);
  }
}
