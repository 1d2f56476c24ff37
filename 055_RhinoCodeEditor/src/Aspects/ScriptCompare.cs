/*
 * View model for comparing an original script with a modified one. The base aspect receives both
 * codes, and this class adds the panel title, localized navigation tips and the language
 * identifier of the modified code.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.UI;

namespace RhinoCodeEditor.Aspects
{
  public class ScriptCompare : ScriptCompareAspect, IEditorScriptCompare
  {
    public string LanguageName { get; protected set; } = string.Empty;

    public string FollowChangesTip { get; protected set; } = Localization.LocalizeString("Follow script changes", 1429);

    public string PrevChangeTip { get; protected set; } = Localization.LocalizeString("Go to previous change", 1430);

    public string NextChangeTip { get; protected set; } = Localization.LocalizeString("Go to next change", 1431);

    public ScriptCompare(IEditorLanguages languages, ICode original, Rhino.Runtime.Code.Code modified)
      : base(original, modified) 
    {
      Title = Localization.LocalizeString("Compare Scripts", 1432);
      // The language is taken from the modified code, not from the original.
      LanguageName = languages.GetLanguageIdentifier(modified.Language.Id);
    }
  }
}
