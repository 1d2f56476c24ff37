/*
 * An abstract options view model that combines general options, keyboard bindings and per-language
 * options for the editor's options dialog, and persists them. Language options are created per
 * language family, with Python further split by major version. Their titles come from the current
 * Languages and are refreshed whenever Languages changes or prefs are loaded. StorePrefs writes
 * only changed language options under a key built from the shared preference group, and LoadPrefs
 * reads them back before calling the base. Setting a non-null Theme applies it to the general
 * options, and TryReadLegacy imports language options from a nested "options" reader.
 */
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Serialization;
using System.Collections.Generic;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.UI;
using Rhino.UI;
using System.Linq;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Registry;

namespace RhinoCodeEditor.Aspects
{
  /////////////////////////////////////////////////
  public abstract class EditorOptionsVM<TGeneral>
  : OptionsAspect<IOptionsGroupAspect, TGeneral,
    EditorLanguageOptionsVM, EditorKeyboardBindingsVM>, IEditorOptions
    where TGeneral : IEditorGeneralOptions
  {
    /// <summary>
    /// Appended to the shared group: a prefGroup of "Editor" gives the key
    /// "Editor.languageOptions".
    /// </summary>
    protected const string PREFS_KEY_EDITOR_LANG_OPTIONS = ".languageOptions";

    /// <summary>
    /// The same group is also handed to EditorKeyboardBindingsVM in the constructor.
    /// </summary>
    protected readonly string m_sharedPrefGroup;

    public string OkButtonText { get; protected set; }
    = Localization.LocalizeString("OK", 61);

    public string CancelButtonText { get; protected set; }
    = Localization.LocalizeString("Cancel", 62);

    public string ApplyButtonText { get; protected set; }
    = Localization.LocalizeString("Apply Changes", 63);

    public string ResetButtonText { get; protected set; }
    = Localization.LocalizeString("Restore Defaults", 64);

    public string ShowTipDotsButtonTip { get; protected set; }
    = Localization.LocalizeString("Show or hide tip dots that provide help " +
      "on options in this dialog.", 66);

    public IEditorLanguages Languages
    {
      get => m_languages;
      set
      {
        // Assigning the current value raises no PropertyChanged and skips the retitling.
        if(m_languages == value)
        {
          return;
        }
        m_languages = value;
        OnPropertyChanged(nameof(Languages));
        // Titles depend on m_languages, so every existing language options object is retitled
        // against the new value.
        RefreshLanguageOptionTitles();
      }
    }

    public IEditorTipCard TipCard
    {
      get => m_tipCardVM;
      protected set
      {
        if(m_tipCardVM == value)
        {
          return;
        }
        m_tipCardVM = value;
        OnPropertyChanged(nameof(TipCard));
      }
    }

    public bool ShowTipDots
    {
      get => m_showTips;
      set
      {
        if(m_showTips != value)
        {
          m_showTips = value;
          OnPropertyChanged(nameof(ShowTipDots));
        }
      }
    }

    public Theme Theme
    {
      get => m_theme;
      set
      {
        // Unlike the other setters there is no equality check, so every assignment raises
        // PropertyChanged. A null theme skips OnThemeChanged, so the general options keep the last
        // theme applied to them.
        m_theme = value;
        OnPropertyChanged(nameof(Theme));
        if(m_theme != null)
        {
          OnThemeChanged();
        }
      }
    }

    protected IEditorLanguages m_languages;
    protected IEditorTipCard m_tipCardVM = new TipCardVM();
    /// <summary>
    /// Tip dots are shown by default.
    /// </summary>
    protected bool m_showTips = true;
    protected Theme m_theme;

    // IEditorOptions members
    IEditorGeneralOptions IEditorOptions.GeneralOptionsAspect => GeneralOptionsAspect;
    IEditorKeyOptions IEditorOptions.KeyOptionsAspect => KeyOptionsAspect;
    /// <summary>
    /// Forwards the interface call to the base Adopt.
    /// </summary>
    IEditorLanguageOptions IEditorOptions.Adopt(LanguageSpec spec) => base.Adopt(spec);

    public EditorOptionsVM(string prefGroup,
      TGeneral generalOptions, IComparer<IOptionsGroupAspect> comparer)
      : base(generalOptions, new EditorKeyboardBindingsVM(prefGroup), comparer)
    {
      m_sharedPrefGroup = prefGroup;
      Title = Localization.LocalizeString("Options", 67);
    }

    public void TryReadLegacy(IReader reader)
    {
      // Without an "options" section, nothing is read and no change is raised.
      if(reader.TryGetReader("options", out var optionsReader))
      {
        // The using block disposes the nested reader once the language options have been read.
        using(optionsReader)
        {
          if(optionsReader.TryReadArray<EditorLanguageOptionsVM>(
            "languageOptions", out var editorLangOptions))
          {
            // The overrides are replaced, then a single change notification is raised for the
            // whole batch.
            ReplaceLanguageOptionsOverrides(editorLangOptions);
            OnOptionsChanged(OptionsChangedArgs.Changed);
          }
      }
      }
    }

    /// <summary>
    /// Converts the identity to a spec and delegates to the spec overload.
    /// </summary>
    protected override EditorLanguageOptionsVM CreateLanguageOptions(LanguageIdentity id) => CreateLanguageOptions((LanguageSpec)id);

    protected override EditorLanguageOptionsVM CreateLanguageOptions(LanguageSpec spec)
    {
      // Python specs are reduced to family plus major version, so all Python 3 versions map to one
      // spec. Every other language is reduced to its family spec, whatever its version.
      spec = spec.Taxon.Family == LanguageSpec.Python.Taxon.Family ? spec.LanguageFamilyMajorSpec : spec.LanguageFamilySpec;
      var options = new EditorLanguageOptionsVM(spec);
      // The title is taken from m_languages as it stands at creation time.
      options.SetTitle(m_languages);
      return options;
    }

    /// <summary>
    /// Matches any Python spec whose major version is 3.
    /// </summary>
    protected static readonly LanguageSpec s_py3Any = new MajorFamilyLanguageSpec(LanguageSpec.Python.Taxon.Family, 3);
    protected override bool TryFindOptions(LanguageSpec spec, out EditorLanguageOptionsVM options)
    {
      // Any Python 3 spec is looked up under LanguageSpec.Python3, so minor versions share one
      // options entry.
      if(s_py3Any.Matches(spec))
      {
        return base.TryFindOptions(LanguageSpec.Python3, out options);
      }
      return base.TryFindOptions(spec, out options);
    }

    protected virtual void OnThemeChanged()
    {
      GeneralOptionsAspect.ApplyTheme(Theme);
    }

    public override void StorePrefs(IAspectPrefs prefs)
    {
      // Order: the base first, then general options, then key bindings, then language options.
      base.StorePrefs(prefs);
      GeneralOptionsAspect.StorePrefs(prefs);
      KeyOptionsAspect.StorePrefs(prefs);

      // This aspect enumerates its option groups; only language options with HasChanges are kept.
      var allOptions = this.OfType<EditorLanguageOptionsVM>()
        .Where(o => o.HasChanges).ToArray();

      // When no language options changed, nothing is written under the language options key.
      if(allOptions.Length > 0)
      {
        prefs.SetArray(
          m_sharedPrefGroup + PREFS_KEY_EDITOR_LANG_OPTIONS, allOptions);
      }
    }

    public override void LoadPrefs(IAspectPrefs prefs)
    {
      // Loading reverses the store order: general options, key bindings and language overrides
      // come first, and the base loads last.
      GeneralOptionsAspect.LoadPrefs(prefs);
      KeyOptionsAspect.LoadPrefs(prefs);

      if(prefs.TryGetArray<EditorLanguageOptionsVM>(
        m_sharedPrefGroup + PREFS_KEY_EDITOR_LANG_OPTIONS,
        out var options))
      {
        ReplaceLanguageOptionsOverrides(options);
        // Retitles every language options object, including those just loaded, against the current
        // Languages.
        RefreshLanguageOptionTitles();
      }

      base.LoadPrefs(prefs);
    }

    protected void RefreshLanguageOptionTitles()
    {
      // Only EditorLanguageOptionsVM groups are retitled; other group types in the enumeration are
      // skipped.
      foreach(var options in this.OfType<EditorLanguageOptionsVM>())
      {
        options.SetTitle(m_languages);
      }
    }
  }
}
