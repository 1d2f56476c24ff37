/*
 * Localizes language-loading status for the editor: it names languages, formats loading and
 * percentage progress lines, and builds error texts for languages that failed to load or are
 * missing. The nested Responder posts these messages onto the aspect's Messages stack. It reads
 * the shared loading format and GetLanguageName from the aspect, so both paths word language names
 * the same way.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.UI;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Aspects
{
  public class EditorLanguagesVM : Rhino.Runtime.Code.Editor.Aspects.LanguagesAspect, IEditorLanguages
  {
    protected string m_loadingFormat = Localization.LocalizeString("Loading {0}", 5);
    public EditorLanguagesVM(LaunchConfigs configs) : base(configs)
    {
    }

    /// <summary>
    /// A completed load yields an empty string; otherwise the loading format is filled with the
    /// language's display name.
    /// </summary>
    public virtual string GetLoadReportMessage(LanguageLoadProgressReport report)
      => report.IsComplete ? string.Empty
        : string.Format(m_loadingFormat, GetLanguageName(report.LanguageSpec));

    protected class Responder : MessageStackLanguageStatusResponder
    {
      protected readonly EditorLanguagesVM m_langs;
      protected string m_loadingScripting = Localization.LocalizeString("Loading Scripting Languages", 4);
      protected string m_loadErrFormat = Localization.LocalizeString("Error Initializing {0}", 6);
      public Responder(EditorLanguagesVM vm, LanguageSpec spec) : base(vm.Messages, spec) => m_langs = vm;
      public Responder(EditorLanguagesVM vm) : base(vm.Messages) => m_langs = vm;

      protected override string GetDefaultMessage() => m_loadingScripting;
      protected override string GetMessage(LanguageSpec spec)
      {
        var name = m_langs.GetLanguageName(spec);
        return string.Format(m_langs.m_loadingFormat, name);
      }

      protected override string GetMessage(LanguageLoadProgressReport report)
      {
        // The fractional value is scaled to a percent and right-aligned to three characters, so a
        // value of 0.5 gives 50, rendered as " 50%" after the loading text.
        var pct = System.Convert.ToInt32(report.Value * 100);
        return string.Format("{0} {1,3}%", GetMessage(report.LanguageSpec), pct);
      }

      protected override string GetMessage(ILanguage language, ProgressChangedEventArgs report)
      {
        var pct = System.Convert.ToInt32(language.Status.Progress.Value * 100);
        // Unlike the report overload, this uses the language's own progress message rather than
        // the localized loading format.
        return string.Format("{0} {1,3}%", language.Status.Progress.Message, pct);
      }
      protected override string GetErroredMessage(ILanguage language)
      {
        var name = m_langs.GetLanguageName(language.Id);
        return string.Format(m_loadErrFormat, name);
      }
    }

    /// <summary>
    /// The result depends on the spec: a Python identity keeps its major version, any other
    /// identity uses its bare name, and a spec that is not an identity falls back to ToString.
    /// </summary>
    public override string GetLanguageName(LanguageSpec spec)
    {
      // only trim language version req for python for now
      if (spec is LanguageIdentity id)
      {
        if (LanguageSpec.Python.Matches(id))
        {
          return id.GetNameWithMajor();
        }
        return id.Name;
      }

      return spec.ToString();
    }

    protected override ILanguageQueryResponderAsync CreateLanguageQueryResponder()
      => new Responder(this);

    protected override ILanguageQueryResponderAsync
      CreateLanguageQueryResponder(LanguageSpec spec) => new Responder(this, spec);

    protected override string GetLanguageLoadErrorMessage()
      => Localization.LocalizeString("Error Loading Language(s)", 7);

    protected override string GetLanguageLoadErrorMessage(LanguageSpec spec)
    {
      string name;
      // Identities go through GetLanguageName so that a missing Python language is named with its
      // major version.
      if (spec is LanguageIdentity id)
        name = GetLanguageName(id);
      else
        name = spec.ToString();
      return string.Format(Localization.LocalizeString("Missing Language \"{0}\"", 817), name);
    }
  }
}
