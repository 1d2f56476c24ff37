using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Create a new script from template and activity
/// </summary>
public class CodeNewOfTemplateCommand : Rhino.Runtime.Code.Editor.Commands.CodeNewOfTemplateCommand<IMainEditor>
{
  /// <summary>
  /// Create a new script from template and activity
  /// </summary>
  public CodeNewOfTemplateCommand(string id, Template template, string group, string description, AddOptions addOptions, bool afterCurrent)
    : base(template, addOptions, afterCurrent)
  {
    // The id is supplied by the caller, since one class serves many templates and each instance
    // needs its own id.
    Id = id;
    // The title is taken from the template the base constructor stored, so it must be set after
    // base runs.
    Title = m_template.Title;
    Description = description;
    Group = group;
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Creating New Script", 818) /* Error Creating New Script */;

  /// <inheritdoc />
  protected override string GetMissingLanguageErrorMessage(LanguageSpec spec)
  {
    // Same fallback as for new language scripts: identities show name and major version, other
    // specs their string form.
    var mintText = spec is LanguageIdentity id ? id.GetNameWithMajor() : spec.ToString();
    return string.Format(Rhino.UI.Localization.LocalizeString("Missing Language \"{0}\"", 819) /* Missing Language "{0}" */, mintText);
  }
}
