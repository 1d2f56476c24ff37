/*
 * Represents one specific script as an openable item that can be filtered by its title or URI
 * text.
 */
using System;

using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to open a single file
/// </summary>
[CommandIdentity("editor.openOneCode")]
public class CodeOpenOneCommand<TEditor>
  : Rhino.Runtime.Code.Editor.Commands.CodeOpenOneCommand<TEditor>, IUriItemCommand
  where TEditor : IMainEditor
{
  /// <summary>
  /// Lowercased once at construction so that Passes does no case conversion on each filter call.
  /// </summary>
  protected string m_filterTitleStr;
  protected string m_filterUriStr;

  /// <inheritdoc />
  public Uri? Uri => m_code.Uri;

  /// <inheritdoc />
  public string UriString { get; }

  /// <summary>
  /// Initializes a new instance of the <see cref="CodeOpenOneCommand{TEditor}"/> class.
  /// </summary>
  public CodeOpenOneCommand(TEditor editor, ICode code, string uriString) : base(editor, code)
  {
    // Passes searches these lowercased strings with the filter exactly as given. For a title
    // "MyTest", the filter "test" matches but "Test" does not; an empty or whitespace filter
    // matches every item.
    m_filterTitleStr = code.Title.ToLower();
    m_filterUriStr = uriString.ToLower();

    Title = code.Title;
    UriString = uriString;
    // The description shows code.Uri, while UriString keeps the caller's string.
    Description = string.Format(Localization.LocalizeString("Open script from {0}", 1019), code.Uri);
  }

  /// <inheritdoc />
  public override bool Passes(string filter) => string.IsNullOrWhiteSpace(filter)
      || m_filterTitleStr.Contains(filter) || m_filterUriStr.Contains(filter);

  /// <inheritdoc />
  protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Script", 1020);
}
