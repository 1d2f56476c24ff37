/*
 * Editor language list that keeps the base behavior except naming, which it hands to
 * LanguagesVM.GetLanguageNameWithMaybeMajor for every language spec.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.PriviZa.Editor
{
  public class GHLanguagesVM : EditorLanguagesVM
  {
    protected static readonly string s_loading = Localization.LocalizeString("Loading", 29);

    public GHLanguagesVM(LaunchConfigs configs) : base(configs) { }

    public override string GetLanguageName(LanguageSpec spec)
    {
      return LanguagesVM.GetLanguageNameWithMaybeMajor(spec);
    }
  }
}
