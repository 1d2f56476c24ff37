/*
 * Per-language editor options on top of the general editor options. The constructor builds every
 * diagnostics, completion, formatting, hover and search-path toggle through Create methods, and
 * the search-path toggle is created last. Assigning a language spec turns the diagnostics and
 * completion toggles on or off by the capabilities of the registered languages that match it, and
 * turns search paths on only for Python with an environment. GetEditorOptions copies the toggle
 * values into a new EditorOptions. Search paths take part in skip, apply, reset and dispose next
 * to the base aspects, and the spec is saved and read under "language".
 */
using System.ComponentModel;
using System.Linq;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

public abstract class LanguageOptionsAspect<TAppearance, TFont, TColor, TBool> : EditorOptionsAspect<TAppearance, TFont, TColor, TBool>, ILanguageOptionsAspect where TAppearance : IToggle2WayAspect<Appearance?> where TFont : IToggle2WayAspect<Font?> where TColor : IToggle2WayAspect<Color?> where TBool : IToggle3WayAspect
{
  /// <summary>
  /// Starts as Any, so an instance built without a spec covers any language, and Write leaves the
  /// key out.
  /// </summary>
  protected LanguageSpec m_spec = LanguageSpec.Any;

  [DataConstructor]
  protected LanguageOptionsAspect()
  {
    // Overrides of these Create methods run before the body of a derived constructor, so they
    // cannot use state that body sets.
    DiagnosticsAspect = CreateDiagnosticsAspect();
    DiagnosticsErrorsAspect = CreateDiagnosticsErrorsAspect();
    DiagnosticsWarningsAspect = CreateDiagnosticsWarningsAspect();
    DiagnosticsInfosAspect = CreateDiagnosticsInfosAspect();
    DiagnosticsHintsAspect = CreateDiagnosticsHintsAspect();
    FormattingAspect = CreateFormattingAspect();
    HoverAspect = CreateHoverAspect();
    CompletionsAspect = CreateCompletionsAspect();
    CompletionsWordBasedAspect = CreateCompletionsWordBasedAspect();
    CompletionsNestedAspect = CreateCompletionsNestedAspect();
    CompletionsSnippetsAspect = CreateCompletionsSnippetsAspect();
    SearchPathsAspect = CreateSearchPathsAspect();
    // Runs after every Create call, so the search paths aspect is handed an object whose toggles
    // all exist.
    SearchPathsAspect.Bind(this);
  }

  /// <summary>
  /// Chains to this() so the toggles exist before the setter below calls OnLanguageSpecChanged,
  /// which sets their Enabled flags.
  /// </summary>
  protected LanguageOptionsAspect(LanguageSpec spec) : this()
  {
    LanguageSpec = spec;
  }

  /// <summary>
  /// Explicit language spec.
  /// </summary>
  public LanguageSpec LanguageSpec
  {
    get { return m_spec; }
    protected set
    {
      // Null becomes Any. An equal spec returns early with no notification and no capability
      // check, so new X(LanguageSpec.Any) leaves the Enabled flags as the Create methods set them.
      var spec = value ?? LanguageSpec.Any;
      if (m_spec == spec)
        return;
      m_spec = spec;
      OnPropertyChanged(nameof(LanguageSpec));
      OnLanguageSpecChanged();
    }
  }

  #region ILanguageOptionsAspect

  /// <summary>
  /// Explicit implementation that hands the concrete ModuleSearchPaths to interface callers.
  /// </summary>
  IModuleSearchPathsAspect ILanguageOptionsAspect.SearchPathsAspect => SearchPathsAspect;

  /// <summary>
  /// Search paths aspect.
  /// </summary>
  public ModuleSearchPaths SearchPathsAspect { get; protected set; }

  protected abstract ModuleSearchPaths CreateSearchPathsAspect();

  #endregion ILanguageOptionsAspect

  #region Commands

  /// <summary>
  /// Each command setter returns early when the same reference is assigned, so PropertyChanged is
  /// raised only on a real change.
  /// </summary>
  protected ICommand? m_addSearchPathCmd;
  public ICommand? AddSearchPathCommand { get { return m_addSearchPathCmd; } set { if (m_addSearchPathCmd == value) return; m_addSearchPathCmd = value; OnPropertyChanged(nameof(AddSearchPathCommand)); } }

  protected ICommand? m_removeSearchPathCmd;
  public ICommand? RemoveSearchPathCommand { get { return m_removeSearchPathCmd; } set { if (m_removeSearchPathCmd == value) return; m_removeSearchPathCmd = value; OnPropertyChanged(nameof(RemoveSearchPathCommand)); } }

  protected ICommand? m_moveSearchPathUpCmd;
  public ICommand? MoveSearchPathUpCommand { get { return m_moveSearchPathUpCmd; } set { if (m_moveSearchPathUpCmd == value) return; m_moveSearchPathUpCmd = value; OnPropertyChanged(nameof(MoveSearchPathUpCommand)); } }

  protected ICommand? m_moveSearchPathDownCmd;
  public ICommand? MoveSearchPathDownCommand { get { return m_moveSearchPathDownCmd; } set { if (m_moveSearchPathDownCmd == value) return; m_moveSearchPathDownCmd = value; OnPropertyChanged(nameof(MoveSearchPathDownCommand)); } }

  protected ICommand? m_revealSearchPathCmd;
  public ICommand? RevealSearchPathCommand { get { return m_revealSearchPathCmd; } set { if (m_revealSearchPathCmd == value) return; m_revealSearchPathCmd = value; OnPropertyChanged(nameof(RevealSearchPathCommand)); } }

  protected ICommand? m_copySearchPathCmd;
  public ICommand? CopySearchPathCommand { get { return m_copySearchPathCmd; } set { if (m_copySearchPathCmd == value) return; m_copySearchPathCmd = value; OnPropertyChanged(nameof(CopySearchPathCommand)); } }

  #endregion Commands

  #region Overrides

  /// <inheritdoc />
  public override EditorOptions GetEditorOptions()
  {
    // A new object is built on every call, holding the toggle values as they are at that moment.
    var options = new EditorOptions();

    options.LineNumbers = LineNumbersAspect.Value;
    options.WhiteSpaces = WhiteSpacesAspect.Value;
    // The toggle value is passed as is; an unset (null) value stays null so the editor keeps its
    // own default.
    options.WhiteSpaceIndent = WhiteSpaceIndentAspect.Value;
    options.IndentationGuides = IndentationGuidesAspect.Value;
    options.MiniMap = MiniMapAspect.Value;
    options.Formatting = FormattingAspect.Value;
    options.Hover = HoverAspect.Value;

    options.Diagnostics = DiagnosticsAspect.Value;
    // The four severity toggles are grouped under the master Diagnostics flag set just above.
    options.DiagnoseOptions = new DiagnoseOptions
    {
      Errors = DiagnosticsErrorsAspect.Value,
      Warnings = DiagnosticsWarningsAspect.Value,
      Infos = DiagnosticsInfosAspect.Value,
      Hints = DiagnosticsHintsAspect.Value,
    };

    options.Completion = CompletionsAspect.Value;
    // The three completion kinds are grouped the same way under the Completion flag.
    options.CompleteOptions = new CompleteOptions
    {
      WordBased = CompletionsWordBasedAspect.Value,
      Nested = CompletionsNestedAspect.Value,
      Snippets = CompletionsSnippetsAspect.Value,
    };

    return options;
  }

  /// <inheritdoc />
  public override EditorTheme GetEditorTheme()
  {
    // Language options add no theme of their own.
    return EditorTheme.Empty;
  }

  /// <inheritdoc cref="Runtime.Code.Editor.Aspects.ILanguageOptionsAspect.Bind" />
  public void Bind(IGeneralOptionsAspect defaults)
  {
    // For each toggle, this passes a setter for its Default, the matching general-options aspect
    // and the property name "Default" to a Bind helper. FormattingAspect and HoverAspect are bound
    // here but are not created by the base class.
    Bind(d => LineNumbersAspect.Default = d, defaults.LineNumbersAspect, "Default");
    Bind(d => WhiteSpacesAspect.Default = d, defaults.WhiteSpacesAspect, "Default");
    Bind(d => WhiteSpaceIndentAspect.Default = d, defaults.WhiteSpaceIndentAspect, "Default");
    Bind(d => IndentationGuidesAspect.Default = d, defaults.IndentationGuidesAspect, "Default");
    Bind(d => MiniMapAspect.Default = d, defaults.MiniMapAspect, "Default");
    Bind(d => DiagnosticsAspect.Default = d, defaults.DiagnosticsAspect, "Default");
    Bind(d => DiagnosticsErrorsAspect.Default = d, defaults.DiagnosticsErrorsAspect, "Default");
    Bind(d => DiagnosticsWarningsAspect.Default = d, defaults.DiagnosticsWarningsAspect, "Default");
    Bind(d => DiagnosticsInfosAspect.Default = d, defaults.DiagnosticsInfosAspect, "Default");
    Bind(d => DiagnosticsHintsAspect.Default = d, defaults.DiagnosticsHintsAspect, "Default");
    Bind(d => FormattingAspect.Default = d, defaults.FormattingAspect, "Default");
    Bind(d => HoverAspect.Default = d, defaults.HoverAspect, "Default");
    Bind(d => CompletionsAspect.Default = d, defaults.CompletionsAspect, "Default");
    Bind(d => CompletionsWordBasedAspect.Default = d, defaults.CompletionsWordBasedAspect, "Default");
    Bind(d => CompletionsNestedAspect.Default = d, defaults.CompletionsNestedAspect, "Default");
    Bind(d => CompletionsSnippetsAspect.Default = d, defaults.CompletionsSnippetsAspect, "Default");
  }

  /// <inheritdoc />
  public override void SkipChanges()
  {
    // Search paths skip their changes before the base does, while apply and reset below run the
    // base first.
    SearchPathsAspect.Skip();
    base.SkipChanges();
  }

  /// <inheritdoc />
  protected override void ApplyAspectChanges()
  {
    base.ApplyAspectChanges();
    SearchPathsAspect.ApplyChanges();
  }

  /// <inheritdoc />
  protected override void ResetAspectChanges()
  {
    base.ResetAspectChanges();
    SearchPathsAspect.Reset();
  }

  /// <summary>
  /// Called when <see cref="LanguageSpec"/> was changed.
  /// </summary>
  protected virtual void OnLanguageSpecChanged()
  {
    // All() returns true on an empty set, so a spec that no registered language passes enables
    // both groups. Example: with two matching languages where only one can complete, canComplete
    // is false.
    var langs = RhinoCode.Languages.QueryRegistered().WherePasses(m_spec).ToArray();
    var canDiagnose = langs.All(e => e.Capabilities.Support.CanDiagnose);
    DiagnosticsAspect.Enabled = canDiagnose;
    DiagnosticsErrorsAspect.Enabled = canDiagnose;
    DiagnosticsWarningsAspect.Enabled = canDiagnose;
    DiagnosticsInfosAspect.Enabled = canDiagnose;
    DiagnosticsHintsAspect.Enabled = canDiagnose;
    var canComplete = langs.All(e => e.Capabilities.Support.CanComplete);
    CompletionsAspect.Enabled = canComplete;
    CompletionsWordBasedAspect.Enabled = canComplete;
    CompletionsNestedAspect.Enabled = canComplete;
    CompletionsSnippetsAspect.Enabled = canComplete;

    // Search paths follow their own rule in GetSearchBoxEnabled, not these capability checks.
    SearchPathsAspect.Enabled = GetSearchBoxEnabled(m_spec);
  }

  /// <summary>
  /// Gets whether search path settings may be overriden.
  /// </summary>
  protected static bool GetSearchBoxEnabled(LanguageSpec spec)
  {
    // The latest registered entry that matches spec is looked up for any language. The result is
    // true only when an entry exists, it reports HasEnviron, and LanguageSpec.Python matches spec;
    // a null entry makes the `is true` test false.
    var pythonEntry = RhinoCode.Languages.QueryRegistered().QueryLatest(spec);
    if (pythonEntry?.Capabilities.HasEnviron is true && LanguageSpec.Python.Matches(spec))
      return true;
    return false;
  }

  /// <inheritdoc />
  public override void Read(IReader reader)
  {
    // The base options are read first. A missing "language" key leaves the current spec and its
    // Enabled flags as they are.
    base.Read(reader);
    if (reader.TryRead("language", out LanguageSpec spec))
      LanguageSpec = spec;
  }

  /// <inheritdoc />
  public override void Write(IWriter writer)
  {
    // Any is not written, and reading that data back keeps a new instance at its default Any.
    if (LanguageSpec != LanguageSpec.Any)
      writer.Write("language", LanguageSpec);
    base.Write(writer);
  }

  /// <inheritdoc />
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      // Search paths are owned here, so they are disposed before the base cleanup runs.
      SearchPathsAspect.Dispose();
    }
    base.Dispose(disposing);
  }

  #endregion Overrides
}
