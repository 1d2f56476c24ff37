using System.Runtime.Versioning;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Create a new script of specified language and activity
/// </summary>
public class CodeNewOfLanguageCommand : Rhino.Runtime.Code.Editor.Commands.CodeNewOfLanguageCommand<IMainEditor>
{
  /// <summary>
  /// Create a new script of specified language and activity
  /// </summary>
  public CodeNewOfLanguageCommand(string id, LanguageIdentity identity, AddOptions addOptions, bool afterCurrent)
    : base(identity, addOptions, afterCurrent)
  {
    Id = id;

    // The language name with its major version goes into both title and description, so two
    // versions of one language stay distinguishable.
    var label = identity.GetNameWithMajor();
    Title = string.Format(Rhino.UI.Localization.LocalizeString("New {0}", 814) /* New {0} */, label);
    Description = string.Format(Rhino.UI.Localization.LocalizeString("Create new empty {0} script", 815) /* Create new empty {0} script */, label);
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Creating New Script", 816) /* Error Creating New Script */;

  /// <inheritdoc />
  protected override string GetMissingLanguageErrorMessage(LanguageSpec spec)
  {
    // A spec that is not a full identity has no major version, so its own string form is shown
    // instead.
    var mintText = spec is LanguageIdentity id ? id.GetNameWithMajor() : spec.ToString();
    return string.Format(Rhino.UI.Localization.LocalizeString("Missing Language \"{0}\"", 817) /* Missing Language "{0}" */, mintText);
  }
}
