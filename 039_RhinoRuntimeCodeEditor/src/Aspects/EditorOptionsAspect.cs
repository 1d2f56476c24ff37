/*
 * Groups eighteen editor-setting toggles, sixteen three-way and two holding nullable integers, and
 * moves them as one unit through apply, reset, skip and dispose. The constructor builds every
 * toggle once through abstract factory methods that subclasses supply. Derived classes also build
 * EditorOptions and EditorTheme snapshots, and those snapshots drive both HasChanges and what
 * Write stores. Read copies a stored editorOptions record into the toggles and applies each value
 * as soon as it is assigned.
 */
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
public abstract class EditorOptionsAspect : OptionsGroupAspect, IEditorOptionsAspect
{
    /// <summary>
    /// The setters are protected, so a subclass can replace a toggle after construction. A
    /// replacement is then the one that apply, reset, skip, dispose and Read act on.
    /// </summary>
    public IToggle3WayAspect LineNumbersAspect { get; protected set; }
    public IToggle3WayAspect WhiteSpacesAspect { get; protected set; }
    public IToggle3WayAspect WhiteSpaceIndentAspect { get; protected set; }
    public IToggle3WayAspect IndentationGuidesAspect { get; protected set; }
    public IToggle3WayAspect MiniMapAspect { get; protected set; }
    public IToggle3WayAspect DiagnosticsAspect { get; protected set; }
    public IToggle3WayAspect DiagnosticsErrorsAspect { get; protected set; }
    public IToggle3WayAspect DiagnosticsWarningsAspect { get; protected set; }
    public IToggle3WayAspect DiagnosticsInfosAspect { get; protected set; }
    public IToggle3WayAspect DiagnosticsHintsAspect { get; protected set; }
    public IToggle3WayAspect FormattingAspect { get; protected set; }
    public IToggle3WayAspect HoverAspect { get; protected set; }
    public IToggle3WayAspect CompletionsAspect { get; protected set; }
    public IToggle3WayAspect CompletionsWordBasedAspect { get; protected set; }
    public IToggle3WayAspect CompletionsNestedAspect { get; protected set; }
    public IToggle3WayAspect CompletionsSnippetsAspect { get; protected set; }
    /// <summary>
    /// These two toggles carry nullable integers rather than three-way states. Read fills them from
    /// the record's Ruler and TabSize values.
    /// </summary>
    public IToggle2WayAspect<int?> RulerGuidesAspect { get; protected set; }
    public IToggle2WayAspect<int?> TabSizeAspect { get; protected set; }

    /// <summary>
    /// This is true whenever either snapshot differs from its Empty value. It measures distance
    /// from the empty baseline, not from the last applied state, so it can stay true after
    /// ApplyChanges.
    /// </summary>
    public override bool HasChanges => GetEditorOptions() != EditorOptions.Empty ||  GetEditorTheme() != EditorTheme.Empty;

    /// <summary>
    /// The factory calls below are virtual calls made from the base constructor, before any derived
    /// constructor body runs. Overrides must not rely on state that the derived constructor sets.
    /// </summary>
    [DataConstructor]
    protected EditorOptionsAspect()
    {
        LineNumbersAspect = CreateLineNumbersAspect();
        WhiteSpacesAspect = CreateWhiteSpacesAspect();
        WhiteSpaceIndentAspect = CreateWhiteSpaceIndentAspect();
        IndentationGuidesAspect = CreateIndentationGuidesAspect();
        MiniMapAspect = CreateMiniMapAspect();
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
        RulerGuidesAspect = CreateRulerGuidesAspect();
        TabSizeAspect = CreateTabSizeAspect();
    }

    /// <summary>
    /// After the toggles commit, HasChanges is re-announced so bound views read it again, and the
    /// group is then flagged with the Applied kind.
    /// </summary>
    public override void ApplyChanges()
    {
        ApplyAspectChanges();
        OnPropertyChanged(nameof(HasChanges));
        OnOptionsGroupChanged(OptionsChangedArgs.Applied);
    }

    /// <summary>
    /// This works like ApplyChanges, but it reports the Changed kind instead of Applied, because
    /// the values were restored rather than committed.
    /// </summary>
    public override void ResetChanges()
    {
        ResetAspectChanges();
        OnPropertyChanged(nameof(HasChanges));
        OnOptionsGroupChanged(OptionsChangedArgs.Changed);
    }

    /// <summary>
    /// Each toggle's Skip is called in turn. Unlike apply and reset, this raises no PropertyChanged
    /// and no group-changed notification.
    /// </summary>
    public override void SkipChanges()
    {
        LineNumbersAspect.Skip();
        WhiteSpacesAspect.Skip();
        WhiteSpaceIndentAspect.Skip();
        IndentationGuidesAspect.Skip();
        MiniMapAspect.Skip();
        DiagnosticsAspect.Skip();
        DiagnosticsErrorsAspect.Skip();
        DiagnosticsWarningsAspect.Skip();
        DiagnosticsInfosAspect.Skip();
        DiagnosticsHintsAspect.Skip();
        FormattingAspect.Skip();
        HoverAspect.Skip();
        CompletionsAspect.Skip();
        CompletionsWordBasedAspect.Skip();
        CompletionsNestedAspect.Skip();
        CompletionsSnippetsAspect.Skip();
        RulerGuidesAspect.Skip();
        TabSizeAspect.Skip();
    }

    /// <summary>
    /// This is virtual so that subclasses can add work around the per-toggle Apply calls. An
    /// override that does not call the base leaves these toggles uncommitted.
    /// </summary>
    protected virtual void ApplyAspectChanges()
    {
        LineNumbersAspect.Apply();
        WhiteSpacesAspect.Apply();
        WhiteSpaceIndentAspect.Apply();
        IndentationGuidesAspect.Apply();
        MiniMapAspect.Apply();
        DiagnosticsAspect.Apply();
        DiagnosticsErrorsAspect.Apply();
        DiagnosticsWarningsAspect.Apply();
        DiagnosticsInfosAspect.Apply();
        DiagnosticsHintsAspect.Apply();
        FormattingAspect.Apply();
        HoverAspect.Apply();
        CompletionsAspect.Apply();
        CompletionsWordBasedAspect.Apply();
        CompletionsNestedAspect.Apply();
        CompletionsSnippetsAspect.Apply();
        RulerGuidesAspect.Apply();
        TabSizeAspect.Apply();
    }

    /// <summary>
    /// This is virtual for the same reason as ApplyAspectChanges. ResetChanges calls it before it
    /// sends its notifications.
    /// </summary>
    protected virtual void ResetAspectChanges()
    {
        LineNumbersAspect.Reset();
        WhiteSpacesAspect.Reset();
        WhiteSpaceIndentAspect.Reset();
        IndentationGuidesAspect.Reset();
        MiniMapAspect.Reset();
        DiagnosticsAspect.Reset();
        DiagnosticsErrorsAspect.Reset();
        DiagnosticsWarningsAspect.Reset();
        DiagnosticsInfosAspect.Reset();
        DiagnosticsHintsAspect.Reset();
        FormattingAspect.Reset();
        HoverAspect.Reset();
        CompletionsAspect.Reset();
        CompletionsWordBasedAspect.Reset();
        CompletionsNestedAspect.Reset();
        CompletionsSnippetsAspect.Reset();
        RulerGuidesAspect.Reset();
        TabSizeAspect.Reset();
    }

    /// <summary>
    /// The group owns the toggles its factories created, so it disposes them only on explicit
    /// disposal, not from a finalizer path. The base class is disposed last.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if(disposing)
        {
            LineNumbersAspect.Dispose();
            WhiteSpacesAspect.Dispose();
            WhiteSpaceIndentAspect.Dispose();
            IndentationGuidesAspect.Dispose();
            MiniMapAspect.Dispose();
            DiagnosticsAspect.Dispose();
            DiagnosticsErrorsAspect.Dispose();
            DiagnosticsWarningsAspect.Dispose();
            DiagnosticsInfosAspect.Dispose();
            DiagnosticsHintsAspect.Dispose();
            FormattingAspect.Dispose();
            HoverAspect.Dispose();
            CompletionsAspect.Dispose();
            CompletionsWordBasedAspect.Dispose();
            CompletionsNestedAspect.Dispose();
            CompletionsSnippetsAspect.Dispose();
            RulerGuidesAspect.Dispose();
            TabSizeAspect.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Base state is read first. When no editorOptions key exists, every toggle keeps the value it
    /// had before the call.
    /// </summary>
    public override void Read(IReader reader)
    {
        base.Read(reader);
        if(reader.TryRead<EditorOptions>("editorOptions", out var editorOptions))
        {
            // Each assignment is followed at once by Apply, so loaded values become committed
            // rather than pending. A later ResetChanges then does not undo the load.
            LineNumbersAspect.ValueOrDefault = editorOptions.LineNumbers;
            LineNumbersAspect.Apply();
            WhiteSpacesAspect.ValueOrDefault = editorOptions.WhiteSpaces;
            WhiteSpacesAspect.Apply();
            WhiteSpaceIndentAspect.ValueOrDefault = editorOptions.WhiteSpaceIndent;
            WhiteSpaceIndentAspect.Apply();
            IndentationGuidesAspect.ValueOrDefault = editorOptions.IndentationGuides;
            IndentationGuidesAspect.Apply();
            // Ruler and TabSize are loaded here, between indentation guides and the minimap. This
            // order differs from the declaration order used by the apply and reset paths.
            RulerGuidesAspect.ValueOrDefault = editorOptions.Ruler;
            RulerGuidesAspect.Apply();
            TabSizeAspect.ValueOrDefault = editorOptions.TabSize;
            TabSizeAspect.Apply();
            MiniMapAspect.ValueOrDefault = editorOptions.MiniMap;
            MiniMapAspect.Apply();
            DiagnosticsAspect.ValueOrDefault = editorOptions.Diagnostics;
            DiagnosticsAspect.Apply();
            // The four diagnostic severity toggles come from the nested DiagnoseOptions record,
            // not from top-level fields.
            DiagnosticsErrorsAspect.ValueOrDefault = editorOptions.DiagnoseOptions.Errors;
            DiagnosticsErrorsAspect.Apply();
            DiagnosticsWarningsAspect.ValueOrDefault = editorOptions.DiagnoseOptions.Warnings;
            DiagnosticsWarningsAspect.Apply();
            DiagnosticsInfosAspect.ValueOrDefault = editorOptions.DiagnoseOptions.Infos;
            DiagnosticsInfosAspect.Apply();
            DiagnosticsHintsAspect.ValueOrDefault = editorOptions.DiagnoseOptions.Hints;
            DiagnosticsHintsAspect.Apply();
            FormattingAspect.ValueOrDefault = editorOptions.Formatting;
            FormattingAspect.Apply();
            HoverAspect.ValueOrDefault = editorOptions.Hover;
            HoverAspect.Apply();
            CompletionsAspect.ValueOrDefault = editorOptions.Completion;
            CompletionsAspect.Apply();
            // The three completion sub-toggles come from the nested CompleteOptions record.
            CompletionsWordBasedAspect.ValueOrDefault = editorOptions.CompleteOptions.WordBased;
            CompletionsWordBasedAspect.Apply();
            CompletionsNestedAspect.ValueOrDefault = editorOptions.CompleteOptions.Nested;
            CompletionsNestedAspect.Apply();
            CompletionsSnippetsAspect.ValueOrDefault = editorOptions.CompleteOptions.Snippets;
            CompletionsSnippetsAspect.Apply();
        }
    }

    /// <summary>
    /// Each snapshot is written only when it differs from its Empty value. A group whose options
    /// snapshot equals EditorOptions.Empty writes no editorOptions key, so a later Read leaves its
    /// toggles untouched.
    /// </summary>
    public override void Write(IWriter writer)
    {
        base.Write(writer);
        var editorOptions = GetEditorOptions();
        if(editorOptions != EditorOptions.Empty)
        {
            writer.Write("editorOptions", editorOptions);
        }
        var editorTheme = GetEditorTheme();
        if(editorTheme != EditorTheme.Empty)
        {
            writer.Write("editorTheme", editorTheme);
        }
    }

    /// <summary>
    /// Subclasses build this snapshot. Comparing it with EditorOptions.Empty decides both
    /// HasChanges and whether Write stores it.
    /// </summary>
    public abstract EditorOptions GetEditorOptions();

    /// <summary>
    /// Comparing this snapshot with EditorTheme.Empty feeds HasChanges and decides whether Write
    /// stores an editorTheme key.
    /// </summary>
    public abstract EditorTheme GetEditorTheme();

    /// <summary>
    /// The constructor calls each Create method exactly once. The toggle returned is stored, and it
    /// is disposed by Dispose(true).
    /// </summary>
    protected abstract IToggle3WayAspect CreateLineNumbersAspect();
    
    protected abstract IToggle3WayAspect CreateWhiteSpacesAspect();

    protected abstract IToggle3WayAspect CreateWhiteSpaceIndentAspect();

    protected abstract IToggle3WayAspect CreateIndentationGuidesAspect();

    protected abstract IToggle3WayAspect CreateMiniMapAspect();

    protected abstract IToggle3WayAspect CreateDiagnosticsAspect();

    protected abstract IToggle3WayAspect CreateDiagnosticsErrorsAspect();

    protected abstract IToggle3WayAspect CreateDiagnosticsWarningsAspect();

    protected abstract IToggle3WayAspect CreateDiagnosticsInfosAspect();

    protected abstract IToggle3WayAspect CreateDiagnosticsHintsAspect();

    protected abstract IToggle3WayAspect CreateFormattingAspect();

    protected abstract IToggle3WayAspect CreateHoverAspect();

    protected abstract IToggle3WayAspect CreateCompletionsAspect();

    protected abstract IToggle3WayAspect CreateCompletionsWordBasedAspect();

    protected abstract IToggle3WayAspect CreateCompletionsNestedAspect();

    protected abstract IToggle3WayAspect CreateCompletionsSnippetsAspect();

    /// <summary>
    /// This returns the toggle for the nullable ruler column. Read assigns editorOptions.Ruler to
    /// it.
    /// </summary>
    protected abstract IToggle2WayAspect<int?> CreateRulerGuidesAspect();

    /// <summary>
    /// This returns the toggle for the nullable tab width. Read assigns editorOptions.TabSize to it
    /// and then applies it.
    /// </summary>
    protected abstract IToggle2WayAspect<int?> CreateTabSizeAspect();
}
}
