/*
 * Adapts the runtime's copy-search-path command to this editor. It supplies a localized title and
 * description, copied and error messages, and a clipboard writer, and passes the options object
 * straight to the base constructor.
 */
using Rhino;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Copy path command.
/// </summary>
[CommandIdentity("editor.optionsCopySearchPath")]
public class OptionsCopySearchPathCommand<TEditor, TOptions> : Rhino.Runtime.Code.Editor.Commands.OptionsCopySearchPathCommand<TOptions>
  where TEditor : IEditor
  where TOptions : IEditorLanguageOptions
{
  #region Constructor

  public OptionsCopySearchPathCommand(TOptions options)
  : base(options)
  {
    Title = Localization.LocalizeString("Copy Path To Clipboard", 939);
    Description = Localization.LocalizeString("Copy Path To Clipboard", 940);
  }

  #endregion

  //-------------------------------------------------------------------------------------------------

  #region Protected

  protected override void CopyToClipboard(string text)
  {
    // Delegates to the SetClipboardText extension on the string instead of calling a platform
    // clipboard API directly.
    text.SetClipboardText();
  }

  protected override string GetCopiedMessage() =>
    Localization.LocalizeString("Path Copied To Clipboard", 941);

  protected override string GetErrorMessage() =>
    Localization.LocalizeString("Error Copying Search Path", 942);

  #endregion
}
