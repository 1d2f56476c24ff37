/*
 * Bundles sixteen three-way toggle aspects covering display, diagnostics, formatting, hover and
 * completion settings. The subclass supplies each toggle through a Create factory, and the
 * constructor calls all of them once. Apply, Reset, Skip and Dispose each fan out to all sixteen
 * toggles. Apply and Reset then raise HasChanges and an options-group notification; Skip raises
 * nothing. Persistence compares the subclass's GetEditorOptions and GetEditorTheme snapshots with
 * their Empty values. Read loads a stored editorOptions entry back into each toggle and applies
 * each toggle immediately.
 */
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents editor options.
/// </summary>
public abstract class EditorOptionsAspect<
  TAppearance,
  TFont,
  TColor,
  TBool>
  : OptionsGroupAspect, IEditorOptionsAspect
  where TAppearance : IToggle2WayAspect<Appearance?>
  where TFont : IToggle2WayAspect<Font?>
  where TColor : IToggle2WayAspect<Color?>
  where TBool : IToggle3WayAspect
{
  #region Members

  /// <summary>
  /// This snapshot decides HasChanges, and Write stores it; when it equals EditorOptions.Empty, no
  /// editorOptions entry is written.
  /// </summary>
  public abstract EditorOptions GetEditorOptions();

  /// <summary>
  /// This theme snapshot is treated like the options one: it counts toward HasChanges, and Write
  /// leaves it out when it equals EditorTheme.Empty.
  /// </summary>
  public abstract EditorTheme GetEditorTheme();

  /// <summary>
  /// Each Create method runs from the base constructor, before any subclass constructor body, so it
  /// can't rely on fields that constructor assigns. This aspect disposes the toggle it returns.
  /// </summary>
  protected abstract TBool CreateLineNumbersAspect();

  protected abstract TBool CreateWhiteSpacesAspect();

  protected abstract TBool CreateWhiteSpaceIndentAspect();

  protected abstract TBool CreateIndentationGuidesAspect();

  protected abstract TBool CreateMiniMapAspect();

  protected abstract TBool CreateDiagnosticsAspect();

  protected abstract TBool CreateDiagnosticsErrorsAspect();

  protected abstract TBool CreateDiagnosticsWarningsAspect();

  protected abstract TBool CreateDiagnosticsInfosAspect();

  protected abstract TBool CreateDiagnosticsHintsAspect();

  protected abstract TBool CreateFormattingAspect();

  protected abstract TBool CreateHoverAspect();

  protected abstract TBool CreateCompletionsAspect();

  protected abstract TBool CreateCompletionsWordBasedAspect();

  protected abstract TBool CreateCompletionsNestedAspect();

  protected abstract TBool CreateCompletionsSnippetsAspect();

  #endregion

  #region Properties

  /// <summary>
  /// Each explicit interface property hands out the same typed toggle instance as
  /// IToggle3WayAspect, so both views share one state.
  /// </summary>
  IToggle3WayAspect IEditorOptionsAspect.LineNumbersAspect => LineNumbersAspect;
  /// <summary>
  /// The constructor fills this from CreateLineNumbersAspect. Apply, Reset, Skip, Dispose and Read
  /// all act on whatever instance the property holds at the time.
  /// </summary>
  public TBool LineNumbersAspect { get; protected set; }
 

  IToggle3WayAspect IEditorOptionsAspect.WhiteSpacesAspect => WhiteSpacesAspect;
  public TBool WhiteSpacesAspect { get; protected set; }
 

  IToggle3WayAspect IEditorOptionsAspect.WhiteSpaceIndentAspect => WhiteSpaceIndentAspect;
  public TBool WhiteSpaceIndentAspect { get; protected set; }


  IToggle3WayAspect IEditorOptionsAspect.IndentationGuidesAspect => IndentationGuidesAspect;
  public TBool IndentationGuidesAspect { get; protected set; }


  IToggle3WayAspect IEditorOptionsAspect.MiniMapAspect => MiniMapAspect;
  public TBool MiniMapAspect { get; protected set; }


  IToggle3WayAspect IEditorOptionsAspect.DiagnosticsAspect => DiagnosticsAspect;
  public TBool DiagnosticsAspect { get; protected set; }


  IToggle3WayAspect IEditorOptionsAspect.DiagnosticsErrorsAspect => DiagnosticsErrorsAspect;
  public TBool DiagnosticsErrorsAspect { get; protected set; }


  IToggle3WayAspect IEditorOptionsAspect.DiagnosticsWarningsAspect => DiagnosticsWarningsAspect;
  public TBool DiagnosticsWarningsAspect { get; protected set; }


  IToggle3WayAspect IEditorOptionsAspect.DiagnosticsInfosAspect => DiagnosticsInfosAspect;
  public TBool DiagnosticsInfosAspect { get; protected set; }


  IToggle3WayAspect IEditorOptionsAspect.DiagnosticsHintsAspect => DiagnosticsHintsAspect;
  public TBool DiagnosticsHintsAspect { get; protected set; }


  IToggle3WayAspect IEditorOptionsAspect.FormattingAspect => FormattingAspect;
  public TBool FormattingAspect { get; protected set; }


  IToggle3WayAspect IEditorOptionsAspect.HoverAspect => HoverAspect;
  public TBool HoverAspect { get; protected set; }


  IToggle3WayAspect IEditorOptionsAspect.CompletionsAspect => CompletionsAspect;
  public TBool CompletionsAspect { get; protected set; }


  IToggle3WayAspect IEditorOptionsAspect.CompletionsWordBasedAspect => CompletionsWordBasedAspect;
  public TBool CompletionsWordBasedAspect { get; protected set; }


  IToggle3WayAspect IEditorOptionsAspect.CompletionsNestedAspect => CompletionsNestedAspect;
  public TBool CompletionsNestedAspect { get; protected set; }


  IToggle3WayAspect IEditorOptionsAspect.CompletionsSnippetsAspect => CompletionsSnippetsAspect;
  public TBool CompletionsSnippetsAspect { get; protected set; }


  /// <summary>
  /// Compares against the Empty snapshots rather than a previously applied state. It is true
  /// whenever either snapshot holds anything.
  /// </summary>
  public override bool HasChanges =>
    GetEditorOptions() != EditorOptions.Empty ||
    GetEditorTheme() != EditorTheme.Empty;

  #endregion

  #region Constructors

  [DataConstructor]
  protected EditorOptionsAspect()
  {
    // Toggles are created in the same group order used by the apply, reset, skip, dispose and read
    // methods.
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
  }

  #endregion

  #region Methods

  /// <summary>
  /// Commits every toggle before notifying, so listeners re-reading HasChanges see the committed
  /// values. The group is then told the change was Applied.
  /// </summary>
  public override void ApplyChanges()
  {
    ApplyAspectChanges();

    OnPropertyChanged(nameof(HasChanges));
    OnOptionsGroupChanged(OptionsChangedArgs.Applied);
  }

  /// <summary>
  /// Mirrors ApplyChanges, but it rolls the toggles back and reports Changed instead of Applied.
  /// </summary>
  public override void ResetChanges()
  {
    ResetAspectChanges();

    OnPropertyChanged(nameof(HasChanges));
    OnOptionsGroupChanged(OptionsChangedArgs.Changed);
  }

  /// <summary>
  /// Only the toggles are touched; unlike Apply and Reset, neither HasChanges nor the options group
  /// is notified.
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
  }

  /// <summary>
  /// Virtual so a subclass can extend it. An override that skips the base call leaves these sixteen
  /// toggles unapplied while ApplyChanges still reports Applied.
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
  }

  /// <summary>
  /// An override that omits the base call leaves these toggles holding their pending values, while
  /// ResetChanges still raises its notifications.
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
  }

  /// <summary>
  /// Toggles are released only on the explicit disposing path, and they are released before the
  /// base cleanup runs.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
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
    }

    base.Dispose(disposing);
  }

  /// <summary>
  /// Base state is read first. If no editorOptions entry exists, every toggle keeps its current
  /// value.
  /// </summary>
  public override void Read(IReader reader)
  {
    base.Read(reader);

    if (reader.TryRead("editorOptions", out EditorOptions editorOptions))
    {
      // Each toggle is assigned and then applied on its own, bypassing ApplyChanges, so loading
      // raises no HasChanges or group notification.
      LineNumbersAspect.ValueOrDefault = editorOptions.LineNumbers;
      LineNumbersAspect.Apply();

      WhiteSpacesAspect.ValueOrDefault = editorOptions.WhiteSpaces;
      WhiteSpacesAspect.Apply();

      WhiteSpaceIndentAspect.ValueOrDefault = editorOptions.WhiteSpaceIndent;
      WhiteSpaceIndentAspect.Apply();

      IndentationGuidesAspect.ValueOrDefault = editorOptions.IndentationGuides;
      IndentationGuidesAspect.Apply();

      MiniMapAspect.ValueOrDefault = editorOptions.MiniMap;
      MiniMapAspect.Apply();

      DiagnosticsAspect.ValueOrDefault = editorOptions.Diagnostics;
      DiagnosticsAspect.Apply();

      // The four severity toggles read the nested DiagnoseOptions rather than top-level fields.
      DiagnosticsErrorsAspect.ValueOrDefault = editorOptions.DiagnoseOptions.Errors;
      DiagnosticsErrorsAspect.Apply();

      DiagnosticsWarningsAspect.ValueOrDefault = editorOptions.DiagnoseOptions.Warnings;
      DiagnosticsWarningsAspect.Apply();

      DiagnosticsInfosAspect.ValueOrDefault = editorOptions.DiagnoseOptions.Infos;
      DiagnosticsInfosAspect.Apply();

      DiagnosticsHintsAspect.ValueOrDefault = editorOptions.DiagnoseOptions.Hints;
      DiagnosticsHintsAspect.Apply();

      // Formatting and hover are loaded from the stored options.
      FormattingAspect.ValueOrDefault = editorOptions.Formatting;
      FormattingAspect.Apply();

      HoverAspect.ValueOrDefault = editorOptions.Hover;
      HoverAspect.Apply();

      CompletionsAspect.ValueOrDefault = editorOptions.Completion;
      CompletionsAspect.Apply();

      // The three completion sub-toggles likewise read the nested CompleteOptions.
      CompletionsWordBasedAspect.ValueOrDefault = editorOptions.CompleteOptions.WordBased;
      CompletionsWordBasedAspect.Apply();

      CompletionsNestedAspect.ValueOrDefault = editorOptions.CompleteOptions.Nested;
      CompletionsNestedAspect.Apply();

      CompletionsSnippetsAspect.ValueOrDefault = editorOptions.CompleteOptions.Snippets;
      CompletionsSnippetsAspect.Apply();
    }
  }

  /// <summary>
  /// Base data is written first. An Empty snapshot writes no key at all, so an untouched group adds
  /// nothing to the output.
  /// </summary>
  public override void Write(IWriter writer)
  {
    base.Write(writer);

    EditorOptions editorOptions = GetEditorOptions();

    if (editorOptions != EditorOptions.Empty)
      writer.Write("editorOptions", editorOptions);

    EditorTheme editorTheme = GetEditorTheme();

    if (editorTheme != EditorTheme.Empty)
      writer.Write("editorTheme", editorTheme);
  }
  
  #endregion
}
