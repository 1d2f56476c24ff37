/*
 * Adapts the runtime's reveal-search-path command to this editor with platform-specific wording.
 * Both localized titles are computed in static fields. The constructor picks the Finder wording
 * when RhinoCode.TargetOS is Mac and the File Explorer wording otherwise, and uses the same text
 * for both title and description. The overrides supply the missing-storage-site and general error
 * texts.
 */
using Eto;
using Eto.Forms;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Reveal path command.
/// </summary>
[CommandIdentity("editor.optionsRevealSearchPath")]
public class OptionsRevealSearchPathCommand<TEditor, TOptions> : Rhino.Runtime.Code.Editor.Commands.OptionsRevealSearchPathCommand<TOptions, Window>, IWindowCommand
  where TEditor : IEditor
  where TOptions : IEditorLanguageOptions
{
  #region Fields

  /// <summary>
  /// Static readonly fields in a generic class are created once for each constructed type, not once
  /// per instance, so each localization lookup runs only that often.
  /// </summary>
  protected static readonly string s_title = Localization.LocalizeString("Reveal Path in File Explorer", 935);
  protected static readonly string s_titleMacOS = Localization.LocalizeString("Reveal Path in Finder", 936);

  #endregion

  //-------------------------------------------------------------------------------------------------

  #region Constructor

  public OptionsRevealSearchPathCommand(TOptions options)
  : base(options)
  {
    Title = RhinoCode.TargetOS is TargetOS.Mac ? s_titleMacOS : s_title;
    Description = RhinoCode.TargetOS is TargetOS.Mac ? s_titleMacOS : s_title;
  }

  #endregion

  //-------------------------------------------------------------------------------------------------

  #region Protected

  protected override string GetMissingStorageSiteErrorMessage() =>
    Localization.LocalizeString("Storage Site Missing", 937);

  protected override string GetErrorMessage() =>
    Localization.LocalizeString("Error Revealing Search Path", 938);

  #endregion
}
