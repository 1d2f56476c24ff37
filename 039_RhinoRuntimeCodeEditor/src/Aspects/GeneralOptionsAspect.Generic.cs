/*
 * Holds the general editor options as a set of child toggle aspects, whose concrete types derived
 * classes supply through the abstract Create methods that the constructor calls once each. The
 * constructor seeds the backing fields, builds each child, copies the seeded values into the
 * children's Default, and sets defaults on the inherited editor aspects. ApplyAspectChanges
 * commits pending child values and then copies the resolved values into the bool and font
 * properties, raising change notifications. SkipChanges and ResetAspectChanges pass through to the
 * base and the thirteen children. GetEditorOptions and GetEditorTheme build snapshots from the
 * children's ValueOrDefault, and Read restores the six theme children from a stored "editorTheme"
 * entry.
 */
#pragma warning disable SA1600

using System;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Extensions;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// The appearance, font and colour children are two-way toggles over nullable values, while the
/// bool children are three-way toggles, so their ValueOrDefault can be null and callers fall back
/// to the matching field.
/// </summary>
public abstract class GeneralOptionsAspect<TAppearance, TFont, TColor, TBool> : EditorOptionsAspect<TAppearance, TFont, TColor, TBool>, IGeneralOptionsAspect
    where TAppearance : IToggle2WayAspect<Appearance?>
    where TFont : IToggle2WayAspect<Font?>
    where TColor : IToggle2WayAspect<Color?>
    where TBool : IToggle3WayAspect
{
    #region Fields
    /// <summary>
    /// Committed values behind the public properties. They also act as the fallback when a
    /// three-way child resolves to null. m_diagsWarnings and m_diagsInfos are never set in the
    /// constructor, so they start false and pass false on as the defaults of the inherited warnings
    /// and infos aspects.
    /// </summary>
    protected bool m_minOnExec;
    protected bool m_recUndoOnExec;
    protected bool m_watchLibraries;
    protected bool m_watchFiles;
    protected bool m_promptExpiredStorage;
    protected bool m_showVaribsOnDebug;
    protected bool m_diagsWarnings;
    protected bool m_diagsInfos;
    protected Font m_termFont;
    #endregion

    #region Children
    /// <summary>
    /// Each explicit interface member returns the same strongly typed child, so callers through
    /// IGeneralOptionsAspect and through this class share one instance.
    /// </summary>
    IToggle2WayAspect<Appearance?> IGeneralOptionsAspect.AppearanceAspect => AppearanceAspect;
    public TAppearance AppearanceAspect { get; protected set; }
    IToggle2WayAspect<Font?> IGeneralOptionsAspect.FontAspect => FontAspect;
    public TFont FontAspect { get; protected set; }
    IToggle2WayAspect<Color?> IGeneralOptionsAspect.BackgroundReadOnlyColorAspect => BackgroundReadOnlyColorAspect;
    public TColor BackgroundReadOnlyColorAspect { get; protected set; }
    IToggle2WayAspect<Color?> IGeneralOptionsAspect.ErrorMessageColorAspect => ErrorMessageColorAspect;
    public TColor ErrorMessageColorAspect { get; protected set; }
    IToggle2WayAspect<Color?> IGeneralOptionsAspect.ErrorMarkerColorAspect => ErrorMarkerColorAspect;
    public TColor ErrorMarkerColorAspect { get; protected set; }
    IToggle2WayAspect<Color?> IGeneralOptionsAspect.ErrorLineColorAspect => ErrorLineColorAspect;
    public TColor ErrorLineColorAspect { get; protected set; }
    IToggle3WayAspect IGeneralOptionsAspect.MinimizeOnExecuteAspect => MinimizeOnExecuteAspect;
    public TBool MinimizeOnExecuteAspect { get; protected set; }
    IToggle3WayAspect IGeneralOptionsAspect.RecordUndoOnExecuteAspect => RecordUndoOnExecuteAspect;
    public TBool RecordUndoOnExecuteAspect { get; protected set; }
    IToggle3WayAspect IGeneralOptionsAspect.WatchLibrariesAspect => WatchLibrariesAspect;
    public TBool WatchLibrariesAspect { get; protected set; }
    IToggle3WayAspect IGeneralOptionsAspect.WatchFilesAspect => WatchFilesAspect;
    public TBool WatchFilesAspect { get; protected set; }
    IToggle3WayAspect IGeneralOptionsAspect.PromptExpiredAspect => PromptExpiredAspect;
    public TBool PromptExpiredAspect { get; protected set; }
    IToggle3WayAspect IGeneralOptionsAspect.ShowVariablesOnDebugAspect => ShowVariablesOnDebugAspect;
    public TBool ShowVariablesOnDebugAspect { get; protected set; }
    IToggle2WayAspect<Font?> IGeneralOptionsAspect.TerminalFontAspect => TerminalFontAspect;
    public TFont TerminalFontAspect { get; protected set; }
    #endregion

    #region Properties
    /// <summary>
    /// Raises OnPropertyChanged only when the value really changes. The protected setter leaves
    /// ApplyAspectChanges as the usual way to change it.
    /// </summary>
    public bool MinimizeOnExecute
    {
        get => m_minOnExec;
        protected set
        {
            if (m_minOnExec == value) return;
            m_minOnExec = value;
            OnPropertyChanged(nameof(MinimizeOnExecute));
        }
    }

    /// <summary>
    /// Unlike the other options this setter is public. A value set here survives the next
    /// ApplyAspectChanges only while RecordUndoOnExecuteAspect resolves to null, because that call
    /// writes the field back onto itself.
    /// </summary>
    public bool RecordUndoOnExecute
    {
        get => m_recUndoOnExec;
        set
        {
            if (m_recUndoOnExec == value) return;
            m_recUndoOnExec = value;
            OnPropertyChanged(nameof(RecordUndoOnExecute));
        }
    }

    public bool WatchLibraries
    {
        get => m_watchLibraries;
        protected set
        {
            if (m_watchLibraries == value) return;
            m_watchLibraries = value;
            OnPropertyChanged(nameof(WatchLibraries));
        }
    }

    public bool WatchFiles
    {
        get => m_watchFiles;
        protected set
        {
            if (m_watchFiles == value) return;
            m_watchFiles = value;
            OnPropertyChanged(nameof(WatchFiles));
        }
    }

    public bool PromptExpired
    {
        get => m_promptExpiredStorage;
        protected set
        {
            if (m_promptExpiredStorage == value) return;
            m_promptExpiredStorage = value;
            OnPropertyChanged(nameof(PromptExpired));
        }
    }

    public bool ShowVariablesOnDebug
    {
        get => m_showVaribsOnDebug;
        protected set
        {
            if (m_showVaribsOnDebug == value) return;
            m_showVaribsOnDebug = value;
            OnPropertyChanged(nameof(ShowVariablesOnDebug));
        }
    }

    public bool DiagnosticsWarnings
    {
        get => m_diagsWarnings;
        protected set
        {
            if (m_diagsWarnings == value) return;
            m_diagsWarnings = value;
            OnPropertyChanged(nameof(DiagnosticsWarnings));
        }
    }

    public bool DiagnosticsInfos
    {
        get => m_diagsInfos;
        protected set
        {
            if (m_diagsInfos == value) return;
            m_diagsInfos = value;
            OnPropertyChanged(nameof(DiagnosticsInfos));
        }
    }

    /// <summary>
    /// Equality goes through Font's == operator, so a font that compares equal to the current one
    /// raises no notification.
    /// </summary>
    public Font TerminalFont
    {
        get => m_termFont;
        protected set
        {
            if (m_termFont == value) return;
            m_termFont = value;
            OnPropertyChanged(nameof(TerminalFont));
        }
    }
    #endregion

    #region Construction
    /// <summary>
    /// Fields are seeded before any child exists so the Default assignments below read them. The
    /// Create overrides run before the derived constructor body, so they must not rely on state
    /// that body sets.
    /// </summary>
    public GeneralOptionsAspect()
    {
        m_minOnExec = true;
        m_recUndoOnExec = true;
        m_watchLibraries = true;
        m_watchFiles = true;
        m_promptExpiredStorage = true;
        m_showVaribsOnDebug = true;
        // Font.Empty is the terminal font when nothing is chosen, and ApplyAspectChanges uses it
        // again when the terminal font child resolves to null.
        m_termFont = Font.Empty;

        AppearanceAspect = CreateAppearanceAspect();
        FontAspect = CreateFontAspect();
        BackgroundReadOnlyColorAspect = CreateBackgroundReadOnlyColorAspect();
        ErrorMessageColorAspect = CreateErrorMessageColorAspect();
        ErrorMarkerColorAspect = CreateErrorMarkerColorAspect();
        ErrorLineColorAspect = CreateErrorLineColorAspect();
        MinimizeOnExecuteAspect = CreateMinimizeOnExecuteAspect();
        MinimizeOnExecuteAspect.Default = m_minOnExec;
        RecordUndoOnExecuteAspect = CreateRecordUndoOnExecuteAspect();
        RecordUndoOnExecuteAspect.Default = m_recUndoOnExec;
        WatchLibrariesAspect = CreateWatchLibrariesAspect();
        WatchLibrariesAspect.Default = m_watchLibraries;
        WatchFilesAspect = CreateWatchFilesAspect();
        WatchFilesAspect.Default = m_watchFiles;
        PromptExpiredAspect = CreatePromptExpiredStorageAspect();
        PromptExpiredAspect.Default = m_promptExpiredStorage;
        // Keeps PromptExpiredAspect enabled only while file watching is on. When
        // WatchFilesAspect's ValueOrDefault changes to false, the prompt is disabled. When it
        // changes to null, m_watchFiles decides, which is true after construction. The handler
        // dereferences PromptExpiredAspect, so this binding follows that child's creation.
        this.Bind<bool?>(v => PromptExpiredAspect.Enabled = v ?? m_watchFiles, WatchFilesAspect, nameof(IToggle3WayAspect.ValueOrDefault));
        ShowVariablesOnDebugAspect = CreateShowVariablesOnDebugAspect();
        ShowVariablesOnDebugAspect.Default = m_showVaribsOnDebug;
        TerminalFontAspect = CreateTerminalFontAspect();
        TerminalFontAspect.Default = m_termFont;
        // Defaults for aspects inherited from EditorOptionsAspect. Among the diagnostics, errors
        // are on and hints off, while warnings and infos take their defaults from the still-false
        // fields.
        LineNumbersAspect.Default = true;
        WhiteSpacesAspect.Default = false;
        WhiteSpaceIndentAspect.Default = true;
        IndentationGuidesAspect.Default = true;
        MiniMapAspect.Default = false;
        DiagnosticsAspect.Default = true;
        DiagnosticsErrorsAspect.Default = true;
        DiagnosticsWarningsAspect.Default = m_diagsWarnings;
        DiagnosticsInfosAspect.Default = m_diagsInfos;
        DiagnosticsHintsAspect.Default = false;
        FormattingAspect.Default = true;
        HoverAspect.Default = true;
        CompletionsAspect.Default = true;
        CompletionsWordBasedAspect.Default = false;
        CompletionsNestedAspect.Default = true;
        CompletionsSnippetsAspect.Default = false;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Reads only the inherited editor aspects, never the fields. Values come from ValueOrDefault,
    /// so an aspect left unset contributes its Default.
    /// </summary>
    public override EditorOptions GetEditorOptions()
    {
        EditorOptions options = new()
        {
            LineNumbers = LineNumbersAspect.ValueOrDefault,
            WhiteSpaces = WhiteSpacesAspect.ValueOrDefault,
            WhiteSpaceIndent = WhiteSpaceIndentAspect.ValueOrDefault,
            IndentationGuides = IndentationGuidesAspect.ValueOrDefault,
            MiniMap = MiniMapAspect.ValueOrDefault,
            Formatting = FormattingAspect.ValueOrDefault,
            Hover = HoverAspect.ValueOrDefault,
            Diagnostics = DiagnosticsAspect.ValueOrDefault,
            DiagnoseOptions = new DiagnoseOptions
            {
                Errors = DiagnosticsErrorsAspect.ValueOrDefault,
                Warnings = DiagnosticsWarningsAspect.ValueOrDefault,
                Infos = DiagnosticsInfosAspect.ValueOrDefault,
                Hints = DiagnosticsHintsAspect.ValueOrDefault,
            },
            Completion = CompletionsAspect.ValueOrDefault,
            CompleteOptions = new CompleteOptions
            {
                WordBased = CompletionsWordBasedAspect.ValueOrDefault,
                Nested = CompletionsNestedAspect.ValueOrDefault,
                Snippets = CompletionsSnippetsAspect.ValueOrDefault,
            },
        };

        return options;
    }

    /// <summary>
    /// The six theme children map one to one onto the EditorTheme members. A null value stays null
    /// in the snapshot.
    /// </summary>
    public override EditorTheme GetEditorTheme()
    {
        EditorTheme theme = new()
        {
            Appearance = AppearanceAspect.ValueOrDefault,
            Font = FontAspect.ValueOrDefault,
            BackgroundReadOnly = BackgroundReadOnlyColorAspect.ValueOrDefault,
            ErrorMessage = ErrorMessageColorAspect.ValueOrDefault,
            ErrorMarker = ErrorMarkerColorAspect.ValueOrDefault,
            ErrorLine = ErrorLineColorAspect.ValueOrDefault,
        };

        return theme;
    }

    /// <summary>
    /// Children skip their pending changes before the base does the same for the inherited aspects.
    /// </summary>
    public override void SkipChanges()
    {
        AppearanceAspect.Skip();
        FontAspect.Skip();
        BackgroundReadOnlyColorAspect.Skip();
        ErrorMessageColorAspect.Skip();
        ErrorMarkerColorAspect.Skip();
        ErrorLineColorAspect.Skip();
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
    /// The base applies first, which commits the inherited diagnostics aspects read further down.
    /// Each child here is applied before its ValueOrDefault is read, so the property sees the
    /// committed value. A null result keeps the current field. For example, if WatchFilesAspect
    /// resolves to null and m_watchFiles is true, WatchFiles stays true and raises nothing.
    /// </summary>
    protected override void ApplyAspectChanges()
    {
        base.ApplyAspectChanges();
        AppearanceAspect.Apply();
        FontAspect.Apply();
        BackgroundReadOnlyColorAspect.Apply();
        ErrorMessageColorAspect.Apply();
        ErrorMarkerColorAspect.Apply();
        ErrorLineColorAspect.Apply();
        MinimizeOnExecuteAspect.Apply();
        MinimizeOnExecute = MinimizeOnExecuteAspect.ValueOrDefault ?? m_minOnExec;
        RecordUndoOnExecuteAspect.Apply();
        RecordUndoOnExecute = RecordUndoOnExecuteAspect.ValueOrDefault ?? m_recUndoOnExec;
        WatchLibrariesAspect.Apply();
        WatchLibraries = WatchLibrariesAspect.ValueOrDefault ?? m_watchLibraries;
        WatchFilesAspect.Apply();
        WatchFiles = WatchFilesAspect.ValueOrDefault ?? m_watchFiles;
        PromptExpiredAspect.Apply();
        PromptExpired = PromptExpiredAspect.ValueOrDefault ?? m_promptExpiredStorage;
        ShowVariablesOnDebugAspect.Apply();
        ShowVariablesOnDebug = ShowVariablesOnDebugAspect.ValueOrDefault ?? m_showVaribsOnDebug;
        // These two aspects are inherited and were already applied by base.ApplyAspectChanges, so
        // no Apply call comes before them.
        DiagnosticsWarnings = DiagnosticsWarningsAspect.ValueOrDefault ?? m_diagsWarnings;
        DiagnosticsInfos = DiagnosticsInfosAspect.ValueOrDefault ?? m_diagsInfos;
        TerminalFontAspect.Apply();
        // Unlike the bool options, a null terminal font does not keep the previous value. It falls
        // back to Font.Empty.
        TerminalFont = TerminalFontAspect.ValueOrDefault ?? Font.Empty;
    }

    /// <summary>
    /// Only the aspects are reset. The bool and font properties keep their committed values until
    /// the next ApplyAspectChanges.
    /// </summary>
    protected override void ResetAspectChanges()
    {
        base.ResetAspectChanges();
        AppearanceAspect.Reset();
        FontAspect.Reset();
        BackgroundReadOnlyColorAspect.Reset();
        ErrorMessageColorAspect.Reset();
        ErrorMarkerColorAspect.Reset();
        ErrorLineColorAspect.Reset();
        MinimizeOnExecuteAspect.Reset();
        RecordUndoOnExecuteAspect.Reset();
        WatchLibrariesAspect.Reset();
        WatchFilesAspect.Reset();
        PromptExpiredAspect.Reset();
        ShowVariablesOnDebugAspect.Reset();
        TerminalFontAspect.Reset();
    }

    /// <summary>
    /// Each factory is called once, from the constructor, and the instance it returns is kept for
    /// the object's lifetime. That instance is the one skipped, applied, reset and disposed here.
    /// </summary>
    protected abstract TAppearance CreateAppearanceAspect();
    protected abstract TFont CreateFontAspect();
    protected abstract TColor CreateBackgroundReadOnlyColorAspect();
    protected abstract TColor CreateErrorMessageColorAspect();
    protected abstract TColor CreateErrorMarkerColorAspect();
    protected abstract TColor CreateErrorLineColorAspect();
    protected abstract TBool CreateMinimizeOnExecuteAspect();
    protected abstract TBool CreateRecordUndoOnExecuteAspect();
    protected abstract TBool CreateWatchLibrariesAspect();
    protected abstract TBool CreateWatchFilesAspect();
    protected abstract TBool CreatePromptExpiredStorageAspect();
    protected abstract TBool CreateShowVariablesOnDebugAspect();
    protected abstract TFont CreateTerminalFontAspect();
    #endregion

    #region Disposable
    /// <summary>
    /// Children are disposed only on explicit disposal, then the base runs in either case.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            AppearanceAspect.Dispose();
            FontAspect.Dispose();
            BackgroundReadOnlyColorAspect.Dispose();
            ErrorMessageColorAspect.Dispose();
            ErrorMarkerColorAspect.Dispose();
            ErrorLineColorAspect.Dispose();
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

    #region Serializable
    /// <summary>
    /// The base reads its own state first. When the reader has an "editorTheme" entry, each theme
    /// child takes the stored value and applies it at once, so it becomes committed rather than
    /// pending. The bool children and the terminal font are not read here, and a missing entry
    /// leaves every theme child as it was.
    /// </summary>
    public override void Read(IReader reader)
    {
        base.Read(reader);
        if (reader.TryRead("editorTheme", out EditorTheme theme))
        {
            AppearanceAspect.ValueOrDefault = theme.Appearance;
            AppearanceAspect.Apply();
            FontAspect.ValueOrDefault = theme.Font;
            FontAspect.Apply();
            BackgroundReadOnlyColorAspect.ValueOrDefault = theme.BackgroundReadOnly;
            BackgroundReadOnlyColorAspect.Apply();
            ErrorMessageColorAspect.ValueOrDefault = theme.ErrorMessage;
            ErrorMessageColorAspect.Apply();
            ErrorMarkerColorAspect.ValueOrDefault = theme.ErrorMarker;
            ErrorMarkerColorAspect.Apply();
            ErrorLineColorAspect.ValueOrDefault = theme.ErrorLine;
            ErrorLineColorAspect.Apply();
        }
    }
    #endregion
}
