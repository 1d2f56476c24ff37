using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Open the selected test view item in editor
/// </summary>
[CommandIdentity("editor.testsOpenItem")]
public class TestsOpenItemCommand : Rhino.Runtime.Code.Editor.Commands.TestsOpenOneSelectedCommand<IMainEditor>
{
  /// <summary>
  /// Command to open selected test view item in editor
  /// </summary>
  public TestsOpenItemCommand() : base()
  {
    // Opens the single selected test item in the editor.
    Title = Rhino.UI.Localization.LocalizeString("Open Selected Test Item", 870) /* Open Selected Test Item */;
    Description = Rhino.UI.Localization.LocalizeString("Opens selected test item in script editor", 871) /* Opens selected test item in script editor */;
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Opening Test", 872) /* Error Opening Test */;
  
  /// <inheritdoc />
  protected override string GetMissingLanguageErrorMessage(LanguageSpec spec)
  {
    // A spec without a full identity is shown by its string form, since it has no major version.
    var mintText = spec is LanguageIdentity id ? id.GetNameWithMajor() : spec.ToString();
    return string.Format(Rhino.UI.Localization.LocalizeString("Missing Language \"{0}\"", 873) /* Missing Language "{0}" */, mintText);
  }
}
