using System;
using System.Linq;

using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Defines the general options aspect.
  /// </summary>
  /// <seealso cref="EditorOptionsAspect" />
  /// <seealso cref="IGeneralOptionsAspect" />
  public abstract class GeneralOptionsAspect : EditorOptionsAspect, IGeneralOptionsAspect
  {
    #region Fields

    /// <summary>
    /// Both diagnostics fields start at the bool default, false, so the warnings and infos toggles
    /// default to off.
    /// </summary>
    protected bool m_diagsWarnings;
    protected bool m_diagsInfos;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the appearance aspect.
    /// </summary>
    /// <value>
    /// The appearance aspect.
    /// </value>
    public IToggle2WayAspect<Appearance?> AppearanceAspect { get; protected set; }

    /// <summary>
    /// Gets the font aspect.
    /// </summary>
    /// <value>
    /// The font aspect.
    /// </value>
    public IToggle2WayAspect<Font?> FontAspect { get; protected set; }

    /// <summary>
    /// Gets the minimize on execute aspect.
    /// </summary>
    /// <value>
    /// The minimize on execute aspect.
    /// </value>
    public IToggle3WayAspect MinimizeOnExecuteAspect { get; protected set; }

    /// <summary>
    /// Gets the record undo on execute aspect.
    /// </summary>
    /// <value>
    /// The record undo on execute aspect.
    /// </value>
    public IToggle3WayAspect RecordUndoOnExecuteAspect { get; protected set; }

    /// <summary>
    /// Gets the watch libraries aspect.
    /// </summary>
    /// <value>
    /// The watch libraries aspect.
    /// </value>
    public IToggle3WayAspect WatchLibrariesAspect { get; protected set; }

    /// <summary>
    /// Gets the watch files aspect.
    /// </summary>
    /// <value>
    /// The watch files aspect.
    /// </value>
    public IToggle3WayAspect WatchFilesAspect { get; protected set; }

    /// <summary>
    /// Gets the prompt expired aspect.
    /// </summary>
    /// <value>
    /// The prompt expired aspect.
    /// </value>
    public IToggle3WayAspect PromptExpiredAspect { get; protected set; }

    /// <summary>
    /// Gets the show variables on debug aspect.
    /// </summary>
    /// <value>
    /// The show variables on debug aspect.
    /// </value>
    public IToggle3WayAspect ShowVariablesOnDebugAspect { get; protected set; }

    /// <summary>
    /// Gets the terminal font aspect.
    /// </summary>
    /// <value>
    /// The terminal font aspect.
    /// </value>
    public IToggle2WayAspect<Font?> TerminalFontAspect { get; protected set; }

    /// <summary>
    /// Gets a value indicating whether to 'minimize-on-execute' the Rhino window.
    /// </summary>
    /// <value>
    ///   <c>true</c> the Rhino window is minimized on execute; otherwise, <c>false</c>.
    /// </value>
    public bool MinimizeOnExecute
    {
      // Setters on these flags raise PropertyChanged only when the value really changes, so
      // reapplying the same settings sends no notifications.
      get
      {
        return m_minOnExec;
      }
      protected set
      {
        if (m_minOnExec != value)
        {
          m_minOnExec = value;
          OnPropertyChanged("MinimizeOnExecute");
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether to record (an undo step) on execute or not.
    /// </summary>
    /// <value>
    ///   <c>true</c> the undo step is recorded on execute; otherwise, <c>false</c>.
    /// </value>
    public bool RecordUndoOnExecute
    {
      get
      {
        return m_recUndoOnExec;
      }
      set
      {
        if (m_recUndoOnExec != value)
        {
          m_recUndoOnExec = value;
          OnPropertyChanged("RecordUndoOnExecute");
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether to watch for libraries beeing changed.
    /// </summary>
    /// <value>
    ///   <c>true</c> watch for changed libraries; otherwise, <c>false</c>.
    /// </value>
    public bool WatchLibraries
    {
      get
      {
        return m_watchLibraries;
      }
      protected set
      {
        if (m_watchLibraries != value)
        {
          m_watchLibraries = value;
          OnPropertyChanged("WatchLibraries");
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether to watch for files beeing changed.
    /// </summary>
    /// <value>
    ///   <c>true</c> watch for changed files; otherwise, <c>false</c>.
    /// </value>
    public bool WatchFiles
    {
      get
      {
        return m_watchFiles;
      }
      protected set
      {
        if (m_watchFiles != value)
        {
          m_watchFiles = value;
          OnPropertyChanged("WatchFiles");
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether to prompt to update an expired function sotrage item.
    /// </summary>
    /// <value>
    ///   <c>true</c> prompt to update an expired function storage item; otherwise, <c>false</c>.
    /// </value>
    public bool PromptExpired
    {
      get
      {
        return m_promptExpiredStorage;
      }
      protected set
      {
        if (m_promptExpiredStorage != value)
        {
          m_promptExpiredStorage = value;
          OnPropertyChanged("PromptExpired");
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether to show the variable panel while debugging.
    /// </summary>
    /// <value>
    ///   <c>true</c> show the variable panel while debugging; otherwise, <c>false</c>.
    /// </value>
    public bool ShowVariablesOnDebug
    {
      get
      {
        return m_showVaribsOnDebug;
      }
      protected set
      {
        if (m_showVaribsOnDebug != value)
        {
          m_showVaribsOnDebug = value;
          OnPropertyChanged("ShowVariablesOnDebug");
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether to apply editor diagnostics warnings or not.
    /// </summary>
    /// <value>
    ///   <c>true</c> apply editor diagnostics warnings; otherwise, <c>false</c>.
    /// </value>
    public bool DiagnosticsWarnings
    {
      get
      {
        return m_diagsWarnings;
      }
      protected set
      {
        if (m_diagsWarnings != value)
        {
          m_diagsWarnings = value;
          OnPropertyChanged("DiagnosticsWarnings");
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether to apply editor diagnostics information.
    /// </summary>
    /// <value>
    ///   <c>true</c> apply editor diagnostics information; otherwise, <c>false</c>.
    /// </value>
    public bool DiagnosticsInfos
    {
      get
      {
        return m_diagsInfos;
      }
      protected set
      {
        if (m_diagsInfos != value)
        {
          m_diagsInfos = value;
          OnPropertyChanged("DiagnosticsInfos");
        }
      }
    }

    /// <summary>
    /// Gets the terminal font.
    /// </summary>
    /// <value>
    /// The terminal font.
    /// </value>
    public Font TerminalFont
    {
      get
      {
        return m_termFont;
      }
      protected set
      {
        if (m_termFont != value)
        {
          m_termFont = value;
          OnPropertyChanged("TerminalFont");
        }
      }
    }

    #endregion

    #region Protected Fields

    /// <summary>
    /// Field initializers run before the base constructor, so these values are already set when the
    /// constructor copies them into the toggle defaults.
    /// </summary>
    protected bool m_minOnExec = true;
    protected bool m_recUndoOnExec = true;
    protected bool m_watchLibraries = true;
    protected bool m_watchFiles = true;
    protected bool m_promptExpiredStorage = true;
    protected bool m_showVaribsOnDebug = true;
    /// <summary>
    /// An empty font stands for no terminal font set, and is also used when the toggle holds null.
    /// </summary>
    protected Font m_termFont = Font.Empty;

    #endregion

    #region (De)Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="GeneralOptionsAspect"/> class.
    /// </summary>
    public GeneralOptionsAspect()
    {
      // Create our 2 way aspects - appearance, and font

      AppearanceAspect = CreateAppearanceAspect();
      // The Create methods are abstract and are called from this constructor, so an override runs
      // before the derived class's constructor body. It must not depend on state that body sets
      // up.
      FontAspect = CreateFontAspect();

      // Create our 3 way aspects in the order we want them to appear in the property
      // grid

      MinimizeOnExecuteAspect = CreateMinimizeOnExecuteAspect();
      // Each default is copied from its backing field, so changing a field initializer also
      // changes what the toggle falls back to.
      MinimizeOnExecuteAspect.Default = m_minOnExec;

      RecordUndoOnExecuteAspect = CreateRecordUndoOnExecuteAspect();
      RecordUndoOnExecuteAspect.Default = m_recUndoOnExec;

      WatchLibrariesAspect = CreateWatchLibrariesAspect();
      WatchLibrariesAspect.Default = m_watchLibraries;

      WatchFilesAspect = CreateWatchFilesAspect();
      WatchFilesAspect.Default = m_watchFiles;

      PromptExpiredAspect = CreatePromptExpiredStorageAspect();
      PromptExpiredAspect.Default = m_promptExpiredStorage;
      // The prompt-expired toggle is only enabled while watching files is on. When the watch-files
      // toggle has no value, the current WatchFiles field decides instead.
      this.Bind<bool?>(v => PromptExpiredAspect.Enabled = v ?? m_watchFiles, WatchFilesAspect, "ValueOrDefault");

      ShowVariablesOnDebugAspect = CreateShowVariablesOnDebugAspect();
      ShowVariablesOnDebugAspect.Default = m_showVaribsOnDebug;

      // Create our nullable font aspect

      TerminalFontAspect = CreateTerminalFontAspect();
      // TerminalFontAspect must be created after the 3-way toggles, because creation order sets
      // the order they show in the property grid.
      TerminalFontAspect.Default = m_termFont;

      // Update the defaults of our toggles

      // Options

      LineNumbersAspect.Default = true;
      // These calls only change the defaults of toggles that the base class creates. They take
      // effect wherever a toggle has no explicit value.
      WhiteSpacesAspect.Default = false;
      WhiteSpaceIndentAspect.Default = true;
      IndentationGuidesAspect.Default = true;
      // A null default means ValueOrDefault yields null, so the ruler setting is passed on unset.
      RulerGuidesAspect.Default = null;
      TabSizeAspect.Default = 2;
      MiniMapAspect.Default = false;

      // Diagnostics

      DiagnosticsAspect.Default = true;
      DiagnosticsErrorsAspect.Default = true;
      DiagnosticsWarningsAspect.Default = m_diagsWarnings;
      DiagnosticsInfosAspect.Default = m_diagsInfos;
      DiagnosticsHintsAspect.Default = false;

      // Code assistance

      FormattingAspect.Default = true;
      HoverAspect.Default = true;

      // Completions

      CompletionsAspect.Default = true;
      CompletionsWordBasedAspect.Default = false;
      CompletionsNestedAspect.Default = true;
      CompletionsSnippetsAspect.Default = false;
    }

    #endregion

    #region Interface: IEditorOptionsAspect Overrides

    /// <summary>
    /// Every setting is read through ValueOrDefault, so a toggle the user never set falls back to
    /// the default assigned in the constructor.
    /// </summary>
    public override EditorOptions GetEditorOptions()
    {
      // The nested diagnose and complete options are rebuilt on each call, so callers get a new
      // snapshot each time rather than a live view.
      return new EditorOptions
      {
        LineNumbers = LineNumbersAspect.ValueOrDefault,
        WhiteSpaces = WhiteSpacesAspect.ValueOrDefault,
        WhiteSpaceIndent = WhiteSpaceIndentAspect.ValueOrDefault,
        IndentationGuides = IndentationGuidesAspect.ValueOrDefault,
        MiniMap = MiniMapAspect.ValueOrDefault,
        TabSize = TabSizeAspect.ValueOrDefault,
        Ruler = RulerGuidesAspect.ValueOrDefault,
        Formatting = FormattingAspect.ValueOrDefault,
        Hover = HoverAspect.ValueOrDefault,
        Diagnostics = DiagnosticsAspect.ValueOrDefault,
        DiagnoseOptions = new Languages.DiagnoseOptions
        {
          Errors = DiagnosticsErrorsAspect.ValueOrDefault,
          Warnings = DiagnosticsWarningsAspect.ValueOrDefault,
          Infos = DiagnosticsInfosAspect.ValueOrDefault,
          Hints = DiagnosticsHintsAspect.ValueOrDefault,
        },
        Completion = CompletionsAspect.ValueOrDefault,
        CompleteOptions = new Languages.CompleteOptions
        {
          WordBased = CompletionsWordBasedAspect.ValueOrDefault,
          Nested = CompletionsNestedAspect.ValueOrDefault,
          Snippets = CompletionsSnippetsAspect.ValueOrDefault,
        }
      };
    }

    public override EditorTheme GetEditorTheme()
    {
      return new EditorTheme
      {
        Appearance = AppearanceAspect.ValueOrDefault,
        Font = FontAspect.ValueOrDefault,
      };
    }

    /// <summary>
    /// Only toggles owned by this class are skipped here. The base call handles the editor toggles
    /// it owns.
    /// </summary>
    public override void SkipChanges()
    {
      // Forward the skip changes to our aspects

      AppearanceAspect.Skip();
      FontAspect.Skip();
      MinimizeOnExecuteAspect.Skip();
      RecordUndoOnExecuteAspect.Skip();
      WatchLibrariesAspect.Skip();
      WatchFilesAspect.Skip();
      PromptExpiredAspect.Skip();
      ShowVariablesOnDebugAspect.Skip();
      TerminalFontAspect.Skip();

      base.SkipChanges();
    }

    /// <summary>
    /// The base properties are applied first. This class then commits each toggle and copies its
    /// value into the matching flag.
    /// </summary>
    protected override void ApplyAspectChanges()
    {
      // Update our base properties

      base.ApplyAspectChanges();

      // Update our aspects

      AppearanceAspect.Apply();
      FontAspect.Apply();
      MinimizeOnExecuteAspect.Apply();
      // A null toggle value keeps the current field, so an unset toggle leaves the flag unchanged.
      MinimizeOnExecute = MinimizeOnExecuteAspect.ValueOrDefault ?? m_minOnExec;
      RecordUndoOnExecuteAspect.Apply();
      RecordUndoOnExecute = RecordUndoOnExecuteAspect.ValueOrDefault ?? m_recUndoOnExec;
      WatchLibrariesAspect.Apply();
      WatchLibraries = WatchLibrariesAspect.ValueOrDefault ?? m_watchLibraries;
      WatchFilesAspect.Apply();
      WatchFiles = WatchFilesAspect.ValueOrDefault ?? m_watchLibraries;
      PromptExpiredAspect.Apply();
      PromptExpired = PromptExpiredAspect.ValueOrDefault ?? m_promptExpiredStorage;
      ShowVariablesOnDebugAspect.Apply();
      ShowVariablesOnDebug = ShowVariablesOnDebugAspect.ValueOrDefault ?? m_showVaribsOnDebug;
      // These two flags read toggles that base.ApplyAspectChanges has already applied, so there is
      // no Apply call here.
      DiagnosticsWarnings = DiagnosticsWarningsAspect.ValueOrDefault ?? m_diagsWarnings;
      DiagnosticsInfos = DiagnosticsInfosAspect.ValueOrDefault ?? m_diagsInfos;

      TerminalFontAspect.Apply();
      // A null font turns into Font.Empty, which matches the field's starting value.
      TerminalFont = TerminalFontAspect.ValueOrDefault ?? Font.Empty;
    }

    /// <summary>
    /// The base reset runs before this class's toggles. It does not change the flag properties.
    /// Those change only on the next apply.
    /// </summary>
    protected override void ResetAspectChanges()
    {
      // Reset our base properties

      base.ResetAspectChanges();

      // Reset our aspects

      AppearanceAspect.Reset();
      FontAspect.Reset();
      MinimizeOnExecuteAspect.Reset();
      RecordUndoOnExecuteAspect.Reset();
      WatchLibrariesAspect.Reset();
      WatchFilesAspect.Reset();
      PromptExpiredAspect.Reset();
      ShowVariablesOnDebugAspect.Reset();
      TerminalFontAspect.Reset();
    }

    #endregion

    #region Interface: IDisposable Overrides

    /// <summary>
    /// The toggles are only disposed on an explicit Dispose, not from a finalizer. They are
    /// disposed before the base class releases its own.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Dispose of our aspects

        AppearanceAspect.Dispose();
        FontAspect.Dispose();
        MinimizeOnExecuteAspect.Dispose();
        RecordUndoOnExecuteAspect.Dispose();
        WatchLibrariesAspect.Dispose();
        WatchFilesAspect.Dispose();
        PromptExpiredAspect.Dispose();
        ShowVariablesOnDebugAspect.Dispose();
        TerminalFontAspect.Dispose();
      }

      base.Dispose(disposing);
    }

    #endregion

    #region Interface: ISerializable Overrides

    /// <summary>
    /// Reads the specified reader.
    /// </summary>
    /// <param name="reader">The reader.</param>
    public override void Read(IReader reader)
    {
      // Base

      base.Read(reader);

      // Only the theme is read here. When no "editorTheme" entry exists, appearance and font keep
      // their current values.
      if (reader.TryRead("editorTheme", out EditorTheme editorTheme))
      {
        AppearanceAspect.ValueOrDefault = editorTheme.Appearance;
        // Apply is called right after each value is set, so the loaded theme is committed at once
        // rather than left pending for a later apply or reset.
        AppearanceAspect.Apply();
        FontAspect.ValueOrDefault = editorTheme.Font;
        FontAspect.Apply();
      }
    }

    #endregion

    #region IGeneralOptionsAspect Create Aspect Functions

    /// <summary>
    /// Derived classes supply the concrete toggles. The constructor calls these in a fixed order
    /// and sets each toggle's default straight away.
    /// </summary>
    protected abstract IToggle2WayAspect<Appearance?> CreateAppearanceAspect();
    protected abstract IToggle2WayAspect<Font?> CreateFontAspect();
    protected abstract IToggle3WayAspect CreateMinimizeOnExecuteAspect();
    protected abstract IToggle3WayAspect CreateRecordUndoOnExecuteAspect();
    protected abstract IToggle3WayAspect CreateWatchLibrariesAspect();
    protected abstract IToggle3WayAspect CreateWatchFilesAspect();
    protected abstract IToggle3WayAspect CreatePromptExpiredStorageAspect();
    protected abstract IToggle3WayAspect CreateShowVariablesOnDebugAspect();
    protected abstract IToggle2WayAspect<Font?> CreateTerminalFontAspect();

    #endregion
  }
}
