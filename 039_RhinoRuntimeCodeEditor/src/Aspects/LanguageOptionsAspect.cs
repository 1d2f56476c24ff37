using System.Linq;

using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Represents a class that handles language options.
  /// </summary>
  public abstract class LanguageOptionsAspect : EditorOptionsAspect, ILanguageOptionsAspect
  {
    #region Fields
    protected ICommand m_addSearchPathCmd;
    protected ICommand m_removeSearchPathCmd;
    protected ICommand m_moveSearchPathUpCmd;
    protected ICommand m_moveSearchPathDownCmd;
    protected ICommand m_revealSearchPathCmd;
    protected ICommand m_copySearchPathCmd;

    protected LanguageSpec m_spec = LanguageSpec.Any;
    #endregion

    #region Properties
    /// <inheritdoc cref="ILanguageOptionsAspect.LanguageSpec"/>
    public LanguageSpec LanguageSpec
    {
      get => m_spec;
      protected set
      {
        // A null spec is stored as Any, so LanguageSpec is never null.
        var spec = value ?? LanguageSpec.Any;
        // Assigning the same spec again raises no notification and does not re-query the
        // registered languages.
        if (m_spec == spec)
          return;

        m_spec = spec;
        OnPropertyChanged();
        OnLanguageSpecChanged();
      }
    }

    /// <inheritdoc cref="ILanguageOptionsAspect.SearchPathsAspect"/>
    public IModuleSearchPathsAspect SearchPathsAspect { get; protected set; }

    /// <summary>
    /// Gets or sets the command that adds a path to the search box.
    /// </summary>
    public ICommand AddSearchPathCommand
    {
      get => m_addSearchPathCmd;
      set
      {
        // Reference equality avoids a change notification when the same command instance is
        // assigned again. The other command setters follow the same pattern.
        if (ReferenceEquals(m_addSearchPathCmd, value))
          return;

        m_addSearchPathCmd = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Gets or sets the command that handles the removal of a search path.
    /// </summary>
    public ICommand RemoveSearchPathCommand
    {
      get => m_removeSearchPathCmd;
      set
      {
        if (ReferenceEquals(m_removeSearchPathCmd, value))
          return;

        m_removeSearchPathCmd = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Gets or sets the command that moves a search path up.
    /// </summary>
    public ICommand MoveSearchPathUpCommand
    {
      get => m_moveSearchPathUpCmd;
      set
      {
        if (ReferenceEquals(m_moveSearchPathUpCmd, value))
          return;

        m_moveSearchPathUpCmd = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Gets or sets the command that moves a search path down.
    /// </summary>
    public ICommand MoveSearchPathDownCommand
    {
      get => m_moveSearchPathDownCmd;
      set
      {
        if (ReferenceEquals(m_moveSearchPathDownCmd, value))
          return;

        m_moveSearchPathDownCmd = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Gets or sets the command that reveals the path in the OS file explorer.
    /// </summary>
    public ICommand RevealSearchPathCommand
    {
      get => m_revealSearchPathCmd;
      set
      {
        if (ReferenceEquals(m_revealSearchPathCmd, value))
          return;

        m_revealSearchPathCmd = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Gets or sets the command that copies the path to the clipboard.
    /// </summary>
    public ICommand CopySearchPathCommand
    {
      get => m_copySearchPathCmd;
      set
      {
        if (ReferenceEquals(m_copySearchPathCmd, value))
          return;

        m_copySearchPathCmd = value;
        OnPropertyChanged();
      }
    }
    #endregion

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="LanguageOptionsAspect"/> class.
    /// </summary>
    [DataConstructor]
    protected LanguageOptionsAspect()
    {
      // Assigned to the field directly so that construction raises no property change and no
      // language handling. A deserialized instance keeps Any until Read supplies a language.
      m_spec = LanguageSpec.Any;
      
      // Created before any LanguageSpec assignment, because OnLanguageSpecChanged sets
      // SearchPathsAspect.Enabled and would fail on a null aspect. The spec constructor chains
      // here first for that reason.
      SearchPathsAspect = CreateSearchPathsAspect();
      SearchPathsAspect.Bind(this);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LanguageOptionsAspect"/> class.
    /// </summary>
    /// <param name="spec">The language to use in the aspect.</param>
    protected LanguageOptionsAspect(LanguageSpec spec)
      : this()
    {
      // Goes through the setter so that a spec other than Any refreshes the diagnostics,
      // completion and search box toggles. Passing null or Any leaves them as they were set at
      // construction.
      LanguageSpec = spec;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Creates the search paths aspect.
    /// </summary>
    protected abstract ModuleSearchPaths CreateSearchPathsAspect();

    /// <inheritdoc />
    public override EditorOptions GetEditorOptions()
    {
      return new EditorOptions
      {
        LineNumbers = LineNumbersAspect.Value,
        WhiteSpaces = WhiteSpacesAspect.Value,
        WhiteSpaceIndent = WhiteSpaceIndentAspect.Value,
        IndentationGuides = IndentationGuidesAspect.Value,
        MiniMap = MiniMapAspect.Value,
        TabSize = TabSizeAspect.Value,
        Ruler = RulerGuidesAspect.Value,
        Formatting = FormattingAspect.Value,
        Hover = HoverAspect.Value,
        Diagnostics = DiagnosticsAspect.Value,
        DiagnoseOptions = new DiagnoseOptions
        {
          Errors = DiagnosticsErrorsAspect.Value,
          Warnings = DiagnosticsWarningsAspect.Value,
          Infos = DiagnosticsInfosAspect.Value,
          Hints = DiagnosticsHintsAspect.Value
        },
        Completion = CompletionsAspect.Value,
        CompleteOptions = new CompleteOptions
        {
          WordBased = CompletionsWordBasedAspect.Value,
          Nested = CompletionsNestedAspect.Value,
          Snippets = CompletionsSnippetsAspect.Value
        }
      };
    }

    /// <inheritdoc />
    public override EditorTheme GetEditorTheme()
    {
      return EditorTheme.Empty;
    }

    /// <inheritdoc />
    public void Bind(IGeneralOptionsAspect defaults)
    {
      // Each local aspect takes its Default from the matching shared aspect, so a value left unset
      // follows the shared setting. Only defaults are bound here, not current values.
      this.Bind(a => LineNumbersAspect.Default = a, defaults.LineNumbersAspect, a => a.Default);
      this.Bind(a => WhiteSpacesAspect.Default = a, defaults.WhiteSpacesAspect, a => a.Default);
      this.Bind(a => WhiteSpaceIndentAspect.Default = a, defaults.WhiteSpaceIndentAspect, a => a.Default);
      this.Bind(a => IndentationGuidesAspect.Default = a, defaults.IndentationGuidesAspect, a => a.Default);
      this.Bind(a => MiniMapAspect.Default = a, defaults.MiniMapAspect, a => a.Default);
      this.Bind(a => DiagnosticsAspect.Default = a, defaults.DiagnosticsAspect, a => a.Default);
      this.Bind(a => DiagnosticsErrorsAspect.Default = a, defaults.DiagnosticsErrorsAspect, a => a.Default);
      this.Bind(a => DiagnosticsWarningsAspect.Default = a, defaults.DiagnosticsWarningsAspect, a => a.Default);
      this.Bind(a => DiagnosticsInfosAspect.Default = a, defaults.DiagnosticsInfosAspect, a => a.Default);
      this.Bind(a => DiagnosticsHintsAspect.Default = a, defaults.DiagnosticsHintsAspect, a => a.Default);
      this.Bind(a => FormattingAspect.Default = a, defaults.FormattingAspect, a => a.Default);
      this.Bind(a => HoverAspect.Default = a, defaults.HoverAspect, a => a.Default);
      this.Bind(a => CompletionsAspect.Default = a, defaults.CompletionsAspect, a => a.Default);
      this.Bind(a => CompletionsWordBasedAspect.Default = a, defaults.CompletionsWordBasedAspect, a => a.Default);
      this.Bind(a => CompletionsNestedAspect.Default = a, defaults.CompletionsNestedAspect, a => a.Default);
      this.Bind(a => CompletionsSnippetsAspect.Default = a, defaults.CompletionsSnippetsAspect, a => a.Default);
      this.Bind(a => TabSizeAspect.Default = a, defaults.TabSizeAspect, a => a.Default);
    }

    /// <inheritdoc />
    public override void SkipChanges()
    {
      // Search path changes are skipped before the base settings so both are discarded together.
      SearchPathsAspect.Skip();
      base.SkipChanges();
    }

    /// <inheritdoc />
    protected override void ApplyAspectChanges()
    {
      // Base settings are applied before search paths, and reset in the same order below.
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
    /// Called when the language spec was updated.
    /// </summary>
    protected virtual void OnLanguageSpecChanged()
    {
      // Handle UI toggle aspects for language support
      var entries = RhinoCode.Languages.QueryRegistered().WherePasses(m_spec).ToArray();

      // Diagnostics stay enabled only if every matching language can diagnose, so one language
      // without support disables them for a broad spec. If no registered language matches, All
      // returns true and the toggles stay enabled.
      var diagnose = entries.All(e => e.Capabilities.Support.CanDiagnose);
      DiagnosticsAspect.Enabled = diagnose;
      DiagnosticsErrorsAspect.Enabled = diagnose;
      DiagnosticsWarningsAspect.Enabled = diagnose;
      DiagnosticsInfosAspect.Enabled = diagnose;
      DiagnosticsHintsAspect.Enabled = diagnose;

      // Completion follows the same rule as diagnostics: all matching languages must support it,
      // and an empty match leaves it enabled.
      var completions = entries.All(e => e.Capabilities.Support.CanComplete);
      CompletionsAspect.Enabled = completions;
      CompletionsWordBasedAspect.Enabled = completions;
      CompletionsNestedAspect.Enabled = completions;
      CompletionsSnippetsAspect.Enabled = completions;

      // Handle the search box state
      SearchPathsAspect.Enabled = GetSearchBoxEnabled(m_spec);
    }

    /// <summary>
    /// Gets if the search box is enabled for the specified language spec.
    /// </summary>
    /// <param name="spec">The language spec to test.</param>
    /// <returns>True if the search box is enabled, false if not.</returns>
    protected static bool GetSearchBoxEnabled(LanguageSpec spec)
    {
      // Only the latest registered match is checked. If nothing matches, latest is null and the
      // search box stays disabled.
      var latest = RhinoCode.Languages.QueryRegistered().QueryLatest(spec);
      if (latest?.Capabilities.HasEnviron ?? false)
      {
        // The box is enabled only when the latest match has an environment and the spec matches
        // Python. Any other language returns false, even if it has an environment.
        if (LanguageSpec.Python.Matches(spec))
          return true;
      }

      return false;
    }
    #endregion

    #region ISerializable Methods
    /// <inheritdoc />
    public override void Read(IReader reader)
    {
      base.Read(reader);
      // The base settings are read first, then the language is set. Setting it changes only the
      // Enabled flags, so values that were read are kept.
      if (reader.TryRead("language", out LanguageSpec lang))
        LanguageSpec = lang;
    }

    /// <inheritdoc />
    public override void Write(IWriter writer)
    {
      // Any is never written, so a missing "language" entry reads back as Any through the initial
      // field value.
      if (LanguageSpec != LanguageSpec.Any)
        writer.Write("language", LanguageSpec);

      base.Write(writer);
    }
    #endregion

    #region IDispose Methods
    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
      // The search paths aspect is owned by this instance and is disposed only on explicit
      // disposal, not from a finalizer.
      if (disposing)
        SearchPathsAspect.Dispose();

      base.Dispose(disposing);
    }
    #endregion
  }
}
