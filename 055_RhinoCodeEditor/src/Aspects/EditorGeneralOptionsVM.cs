/*
 * Holds the editor's General options: localized labels and tips for each option, three extra
 * tri-state toggles for console tab icons, tip dots and zen mode on top of the inherited aspects,
 * and change-notifying properties that expose their resolved values. Each option lives in a toggle
 * aspect. LoadPrefs reads stored values into the aspects, ApplyAspectChanges commits them and
 * copies the results into ShowTipDots, ZenMode and TabStyleConsole, and StorePrefs writes them
 * back. Preference keys are the constructor's group string followed by a fixed suffix, so
 * instances built with the same group read and write the same keys. Loading prefs, applying a
 * theme and pushing font changes each end by raising an options-group change.
 */
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Serialization;
using Rhino.UI;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects;

public class EditorGeneralOptionsVM : GeneralOptionsAspect, IEditorGeneralOptions
{
  #region Fields

  /// <summary>
  /// Key suffixes appended to m_prefSharedGroup; for a group "editor" the zen mode key becomes
  /// "editor.zenMode".
  /// </summary>
  protected const string PREFS_KEY_EDITOR_FNT = ".editorFont";
  protected const string PREFS_KEY_TERMNL_FNT = ".terminalFont";
  protected const string PREFS_KEY_PROMPT_EXPIRED = ".promptExpired";
  protected const string PREFS_KEY_SHOW_VARS_ON_DEBUG = ".showVarsOnDebug";
  protected const string PREFS_KEY_CNSL_ICONS = ".consoleTabIcons";
  protected const string PREFS_KEY_TIPDOTS = ".tipDots";
  protected const string PREFS_KEY_ZEN_MODE = ".zenMode";
  protected const string PREFS_KEY_SHOW_WARNS = ".showWarnings";
  protected const string PREFS_KEY_SHOW_INFOS = ".showInfos";

  /// <summary>
  /// Label and tip strings are resolved once per instance, when its fields initialize, and are
  /// handed to the aspects created by the constructor and the factory overrides below.
  /// </summary>
  protected string m_fontText = Localization.LocalizeString("Source Editor Font", 68);
  protected string m_fontTip = Localization.LocalizeString("Choose custom font for editor control. This does not affect the rest of user interface.", 69);

  protected string m_minOnExecText = Localization.LocalizeString("Minimize Editor When Running", 70);
  protected string m_minOnExecTip = Localization.LocalizeString("Enable or disable minimizing editor when running script to allow interaction with main user interface", 71);

  protected string m_recDocUndoExecText = Localization.LocalizeString("Record Script Run", 72);
  protected string m_recDocUndoExecTip = Localization.LocalizeString("Enable or disable recording undo operation so changes made to document by script can be undone later", 73);

  protected string m_watchBrowsersText = Localization.LocalizeString("Watch Directory Changes", 1172);
  protected string m_watchBrowsersTip = Localization.LocalizeString("Enable or disable listening for folder changes in Explorer, Templates, Examples, and Tests panels.", 1203);

  protected string m_watchFilesText = Localization.LocalizeString("Watch File Changes", 1204);
  protected string m_watchFilesTip = Localization.LocalizeString("Enable or disable listening for scripts file changes.", 1205);

  protected string m_promptExpiredFilesText = Localization.LocalizeString("When Script/Project File Changes", 74);
  /// <summary>
  /// Labels for the two states of the prompt-expired toggle, passed to its aspect in
  /// CreatePromptExpiredStorageAspect.
  /// </summary>
  protected string m_promptExpiredFilesYes = Localization.LocalizeString("Ask To Reload", 75);
  protected string m_promptExpiredFilesNo = Localization.LocalizeString("Reload Automatically", 76);
  protected string m_promptExpiredFilesTip = Localization.LocalizeString("Choose whether editor should notify when script or project file is changed outside of editor, or automatically reload to match file.", 77);

  protected string m_showVarsOnDebugText = Localization.LocalizeString("Show Variables On Debug", 78);
  protected string m_showVarsOnDebugTip = Localization.LocalizeString("When checked, editor opens variables panel when debugging starts.", 79);

  protected string m_termFontText = Localization.LocalizeString("Terminal Font", 80);
  protected string m_termFontTip = Localization.LocalizeString("Choose custom font for terminal control. This does not affect the rest of user interface.", 81);

  protected string m_consoleIconsText = Localization.LocalizeString("Show Console Tab Icons", 82);
  protected string m_consoleIconsTip = Localization.LocalizeString("When checked, editor shows icons on console panel selector tabs", 83);

  protected string m_showTipDotsText = Localization.LocalizeString("Show Tip Dots", 84);
  protected string m_showTipDotsTip = Localization.LocalizeString("When checked, editor shows small help icons in front of most options and fields with detailed information.", 85);

  protected string m_zenModeText = Localization.LocalizeString("Zen Mode", 86);
  protected string m_zenModeTip = Localization.LocalizeString("When checked, editor will only use color when necessary for example on showing error messages.", 87);

  /// <summary>
  /// Prefix prepended to every preference key this class stores or loads; set once in the
  /// constructor.
  /// </summary>
  protected readonly string m_prefSharedGroup;

  /// <summary>
  /// Backing values that also seed the aspect defaults in the constructor: tip dots default on, zen
  /// mode off, and console icons off because the console style starts as TextOnly.
  /// </summary>
  protected bool m_showTipDots = true;
  protected bool m_zenMode;
  protected TabStyle m_tabStyleBrowser;
  protected TabStyle m_tabStyleConsole = TabStyle.TextOnly;

  #endregion Fields

  #region Properties

  public string SharedOptionsHeader { get; protected set; } = Localization.LocalizeString("Shared", 88);

  public IToggle3WayAspect ConsoleIconsAspect { get; protected set; }

  public IToggle3WayAspect ShowTipDotsAspect { get; protected set; }

  public IToggle3WayAspect ZenModeAspect { get; protected set; }

  /// <summary>
  /// The setter raises PropertyChanged only when the value actually differs, so ApplyAspectChanges
  /// can reassign it on every apply without sending redundant notifications; the other three
  /// properties follow the same pattern.
  /// </summary>
  public bool ShowTipDots
  {
    get { return m_showTipDots; }
    protected set
    {
      if (m_showTipDots != value)
      {
        m_showTipDots = value;
        OnPropertyChanged(nameof(ShowTipDots));
      }
    }
  }

  public bool ZenMode
  {
    get { return m_zenMode; }
    protected set
    {
      if (m_zenMode != value)
      {
        m_zenMode = value;
        OnPropertyChanged(nameof(ZenMode));
      }
    }
  }

  public TabStyle TabStyleBrowser
  {
    get { return m_tabStyleBrowser; }
    protected set
    {
      if (m_tabStyleBrowser != value)
      {
        m_tabStyleBrowser = value;
        OnPropertyChanged(nameof(TabStyleBrowser));
      }
    }
  }

  /// <summary>
  /// Resolved from ConsoleIconsAspect in ApplyAspectChanges, which only ever produces IconAndText
  /// or TextOnly.
  /// </summary>
  public TabStyle TabStyleConsole
  {
    get { return m_tabStyleConsole; }
    protected set
    {
      if (m_tabStyleConsole != value)
      {
        m_tabStyleConsole = value;
        OnPropertyChanged(nameof(TabStyleConsole));
      }
    }
  }

  #endregion Properties

  #region (De)Constructor

  /// <summary>
  /// prefGroup becomes the key prefix for every option stored here. Each extra toggle's Default is
  /// taken from its backing field before anything is loaded, so a toggle with no value resolves to
  /// those initial states.
  /// </summary>
  public EditorGeneralOptionsVM(string prefGroup) // as a child options
  {
    m_prefSharedGroup = prefGroup;

    ConsoleIconsAspect = new EditorToggle3VM(m_consoleIconsText, m_consoleIconsTip);
    // True only when the initial console style is not TextOnly; with the field initializer this is
    // false.
    ConsoleIconsAspect.Default = m_tabStyleConsole != TabStyle.TextOnly;

    ShowTipDotsAspect = new EditorToggle3VM(m_showTipDotsText, m_showTipDotsTip);
    ShowTipDotsAspect.Default = m_showTipDots;

    ZenModeAspect = new EditorToggle3VM(m_zenModeText, m_zenModeTip);
    ZenModeAspect.Default = m_zenMode;

    Title = Localization.LocalizeString("General", 92);
  }

  #endregion (De)Constructor

  #region Public methods

  /// <summary>
  /// Commits only the editor font aspect, leaving any other pending aspect edits unapplied, then
  /// announces the group change.
  /// </summary>
  public void PushFontChanges()
  {
    FontAspect.Apply();
    OnOptionsGroupChanged(OptionsChangedArgs.Changed);
  }

  /// <summary>
  /// Theme values become the defaults of appearance and both fonts, with the theme fonts converted
  /// to display fonts first; ApplyAspectChanges then commits aspect changes before the change event
  /// fires.
  /// </summary>
  public virtual void ApplyTheme(Theme theme)
  {
    AppearanceAspect.Default = theme.Appearance;
    FontAspect.Default = theme.FontEditor.ToDisplayFont();
    TerminalFontAspect.Default = theme.FontTerminal.ToDisplayFont();
    ApplyAspectChanges();
    OnOptionsGroupChanged(OptionsChangedArgs.Changed);
  }

  #endregion Public methods

  #region From IEditorOptionsAspect

  /// <summary>
  /// Discards pending edits: the base call handles the inherited aspects, and the three toggles
  /// created in this class are skipped after it.
  /// </summary>
  public override void SkipChanges()
  {
    base.SkipChanges();
    ConsoleIconsAspect.Skip();
    ShowTipDotsAspect.Skip();
    ZenModeAspect.Skip();
  }

  /// <summary>
  /// The base stores first, then each option under the shared group prefix. An aspect with no value
  /// unsets its key instead of writing a default, so a later load finds no key and resets that
  /// aspect.
  /// </summary>
  public override void StorePrefs(IAspectPrefs prefs)
  {
    base.StorePrefs(prefs);

    SetPref(prefs, FontAspect, m_prefSharedGroup + PREFS_KEY_EDITOR_FNT);
    SetPref(prefs, TerminalFontAspect, m_prefSharedGroup + PREFS_KEY_TERMNL_FNT);
    SetPref(prefs, PromptExpiredAspect, m_prefSharedGroup + PREFS_KEY_PROMPT_EXPIRED);
    SetPref(prefs, ShowVariablesOnDebugAspect, m_prefSharedGroup + PREFS_KEY_SHOW_VARS_ON_DEBUG);
    SetPref(prefs, ConsoleIconsAspect, m_prefSharedGroup + PREFS_KEY_CNSL_ICONS);
    SetPref(prefs, ShowTipDotsAspect, m_prefSharedGroup + PREFS_KEY_TIPDOTS);
    SetPref(prefs, ZenModeAspect, m_prefSharedGroup + PREFS_KEY_ZEN_MODE);
    SetPref(prefs, DiagnosticsWarningsAspect, m_prefSharedGroup + PREFS_KEY_SHOW_WARNS);
    SetPref(prefs, DiagnosticsInfosAspect, m_prefSharedGroup + PREFS_KEY_SHOW_INFOS);
  }

  /// <summary>
  /// Reads the shared keys into the aspects before base.LoadPrefs runs, then applies all aspects so
  /// the resolved properties update, and finally raises a single group change. A missing key resets
  /// its aspect.
  /// </summary>
  public override void LoadPrefs(IAspectPrefs prefs)
  {
    LoadPref(prefs, FontAspect, m_prefSharedGroup + PREFS_KEY_EDITOR_FNT);
    LoadPref(prefs, TerminalFontAspect, m_prefSharedGroup + PREFS_KEY_TERMNL_FNT);
    LoadPref(prefs, PromptExpiredAspect, m_prefSharedGroup + PREFS_KEY_PROMPT_EXPIRED);
    LoadPref(prefs, ShowVariablesOnDebugAspect, m_prefSharedGroup + PREFS_KEY_SHOW_VARS_ON_DEBUG);
    LoadPref(prefs, ConsoleIconsAspect, m_prefSharedGroup + PREFS_KEY_CNSL_ICONS);
    LoadPref(prefs, ShowTipDotsAspect, m_prefSharedGroup + PREFS_KEY_TIPDOTS);
    LoadPref(prefs, ZenModeAspect, m_prefSharedGroup + PREFS_KEY_ZEN_MODE);
    LoadPref(prefs, DiagnosticsWarningsAspect, m_prefSharedGroup + PREFS_KEY_SHOW_WARNS);
    LoadPref(prefs, DiagnosticsInfosAspect, m_prefSharedGroup + PREFS_KEY_SHOW_INFOS);
    base.LoadPrefs(prefs);

    ApplyAspectChanges();

    OnOptionsGroupChanged(OptionsChangedArgs.Changed);
  }

  /// <summary>
  /// Each toggle is applied before its ValueOrDefault is read, so the property copies the state
  /// that was just committed.
  /// </summary>
  protected override void ApplyAspectChanges()
  {
    base.ApplyAspectChanges();

    ConsoleIconsAspect.Apply();
    // By precedence this is (ValueOrDefault ?? current style is not TextOnly) ? IconAndText :
    // TextOnly. Example: a null value with the current style TextOnly gives false, so TextOnly
    // stays; a value of true gives IconAndText.
    TabStyleConsole = ConsoleIconsAspect.ValueOrDefault ?? m_tabStyleConsole != TabStyle.TextOnly ? TabStyle.IconAndText : TabStyle.TextOnly;

    ShowTipDotsAspect.Apply();
    // A null ValueOrDefault keeps the current value, so the setter sees no change and raises
    // nothing.
    ShowTipDots = ShowTipDotsAspect.ValueOrDefault ?? ShowTipDots;

    ZenModeAspect.Apply();
    ZenMode = ZenModeAspect.ValueOrDefault ?? ZenMode;
  }

  /// <summary>
  /// Resets the three local toggles after the base resets the inherited aspects.
  /// </summary>
  protected override void ResetAspectChanges()
  {
    base.ResetAspectChanges();
    ConsoleIconsAspect.Reset();
    ShowTipDotsAspect.Reset();
    ZenModeAspect.Reset();
  }

  /// <summary>
  /// Factories for the inherited aspects; these give each one the localized label and tip defined
  /// in the fields.
  /// </summary>
  protected override IToggle3WayAspect CreateMinimizeOnExecuteAspect() => new EditorToggle3VM(m_minOnExecText, m_minOnExecTip);
  protected override IToggle3WayAspect CreateRecordUndoOnExecuteAspect() => new EditorToggle3VM(m_recDocUndoExecText, m_recDocUndoExecTip);
  protected override IToggle3WayAspect CreateWatchLibrariesAspect() => new EditorToggle3VM(m_watchBrowsersText, m_watchBrowsersTip);
  protected override IToggle3WayAspect CreateWatchFilesAspect() => new EditorToggle3VM(m_watchFilesText, m_watchFilesTip);
  /// <summary>
  /// The two extra strings label the ask-to-reload and reload-automatically states.
  /// </summary>
  protected override IToggle3WayAspect CreatePromptExpiredStorageAspect() => new EditorToggle3VM(m_promptExpiredFilesText, m_promptExpiredFilesTip, m_promptExpiredFilesYes, m_promptExpiredFilesNo);
  protected override IToggle3WayAspect CreateShowVariablesOnDebugAspect() => new EditorToggle3VM(m_showVarsOnDebugText, m_showVarsOnDebugTip);
  protected override IToggle2WayAspect<Font?> CreateTerminalFontAspect() => new EditorToggle2VM<Font?>(m_termFontText, m_termFontTip);
  protected override IToggle2WayAspect<Font?> CreateFontAspect() => new EditorToggle2VM<Font?>(m_fontText, m_fontTip);

  /// <summary>
  /// The remaining aspects are created with empty label and tip text.
  /// </summary>
  protected override IToggle2WayAspect<Appearance?> CreateAppearanceAspect() => new EditorToggle2VM<Appearance?>(string.Empty, string.Empty);
  protected override IToggle3WayAspect CreateLineNumbersAspect() => new EditorToggle3VM(string.Empty, string.Empty);
  protected override IToggle3WayAspect CreateWhiteSpacesAspect() => new EditorToggle3VM(string.Empty, string.Empty);
  protected override IToggle3WayAspect CreateWhiteSpaceIndentAspect() => new EditorToggle3VM(string.Empty, string.Empty);
  protected override IToggle3WayAspect CreateIndentationGuidesAspect() => new EditorToggle3VM(string.Empty, string.Empty);
  protected override IToggle3WayAspect CreateMiniMapAspect() => new EditorToggle3VM(string.Empty, string.Empty);

  protected override IToggle3WayAspect CreateDiagnosticsAspect() => new EditorToggle3VM(string.Empty, string.Empty);
  protected override IToggle3WayAspect CreateDiagnosticsErrorsAspect() => new EditorToggle3VM(string.Empty, string.Empty);
  protected override IToggle3WayAspect CreateDiagnosticsWarningsAspect() => new EditorToggle3VM(string.Empty, string.Empty);
  protected override IToggle3WayAspect CreateDiagnosticsInfosAspect() => new EditorToggle3VM(string.Empty, string.Empty);
  protected override IToggle3WayAspect CreateDiagnosticsHintsAspect() => new EditorToggle3VM(string.Empty, string.Empty);

  protected override IToggle3WayAspect CreateFormattingAspect() => new EditorToggle3VM(string.Empty, string.Empty);
  protected override IToggle3WayAspect CreateHoverAspect() => new EditorToggle3VM(string.Empty, string.Empty);

  protected override IToggle3WayAspect CreateCompletionsAspect() => new EditorToggle3VM(string.Empty, string.Empty);
  protected override IToggle3WayAspect CreateCompletionsWordBasedAspect() => new EditorToggle3VM(string.Empty, string.Empty);
  protected override IToggle3WayAspect CreateCompletionsNestedAspect() => new EditorToggle3VM(string.Empty, string.Empty);
  protected override IToggle3WayAspect CreateCompletionsSnippetsAspect() => new EditorToggle3VM(string.Empty, string.Empty);

  protected override IToggle2WayAspect<int?> CreateRulerGuidesAspect() => new EditorToggle2VM<int?>(string.Empty, string.Empty);
  protected override IToggle2WayAspect<int?> CreateTabSizeAspect() => new EditorToggle2VM<int?>(string.Empty, string.Empty);

  /// <summary>
  /// A font aspect with no value removes its key rather than storing anything.
  /// </summary>
  protected static void SetPref(IAspectPrefs prefs, IToggle2WayAspect<Font?> aspect, string key)
  {
    Font? font = aspect.Value;
    if (font != null) prefs.Set(key, font.Value);
    else prefs.Unset(key);
  }

  protected static void SetPref(IAspectPrefs prefs, IToggle3WayAspect aspect, string key)
  {
    // Only true or false is written; a null tri-state value unsets the key.
    bool? val = aspect.Value;
    if (val != null) prefs.SetBoolean(key, val.Value);
    else prefs.Unset(key);
  }

  protected static void LoadPref(IAspectPrefs prefs, IToggle2WayAspect<Font?> aspect, string key)
  {
    // A font found under the key becomes the aspect value; otherwise Reset is called on the
    // aspect.
    if (prefs.TryGet<Font>(key, out var v)) aspect.Value = v;
    else aspect.Reset();
  }

  protected static void LoadPref(IAspectPrefs prefs, IToggle3WayAspect aspect, string key)
  {
    // TryGetBoolean yields a nullable flag, which is assigned exactly as returned when the key is
    // found.
    if (prefs.TryGetBoolean(key, out bool? val)) aspect.Value = val;
    else aspect.Reset();
  }

  #endregion From IEditorOptionsAspect

  #region Protected methods

  /// <summary>
  /// When disposing, releases the terminal font aspect and the three local toggles before calling
  /// the base.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      TerminalFontAspect.Dispose();
      ConsoleIconsAspect.Dispose();
      ShowTipDotsAspect.Dispose();
      ZenModeAspect.Dispose();
    }

    base.Dispose(disposing);
  }

  #endregion Protected methods

  /// <summary>
  /// Reader and writer serialization carry nothing for this type; in this class, options persist
  /// through StorePrefs and LoadPrefs.
  /// </summary>
  public override void Read(IReader reader) { }
  public override void Write(IWriter writer) { }
}
