/*
 * Holds nineteen toggle aspects, one per editor setting, and manages them as a group: five two-way
 * toggles for appearance, font and three error colors, and fourteen three-way toggles for display,
 * diagnostics and completion switches. The constructor fills every aspect through abstract factory
 * methods, and ApplyChanges, ResetChanges, SkipChanges and Dispose pass each call on to all
 * nineteen. Derived classes supply GetEditorOptions and GetEditorTheme, which HasChanges and Write
 * compare against the Empty values. Read restores aspects from the "editorOptions" and
 * "editorTheme" entries that Write emits, assigning and applying each aspect in turn.
 */
using System.ComponentModel;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>Provides a base class to implement an options group.</summary>
  public abstract class OptionsGroupAspect<TAppearance, TFont, TColor, TBool> :
    AspectWithPrefs, IOptionsGroupAspect
    where TAppearance : IToggle2WayAspect<Display.Appearance?>
    where TFont : IToggle2WayAspect<Display.Font?>
    where TColor : IToggle2WayAspect<Display.Color?>
    where TBool : IToggle3WayAspect
  {
    /// <summary>Returns the editor options based on the current state.</summary>
    /// <returns>Returns the editor options.</returns>
    public abstract EditorOptions GetEditorOptions();

    /// <summary>Returns the editor theme based on the current state.</summary>
    /// <returns>Returns the editor theme.</returns>
    public abstract EditorTheme GetEditorTheme();

    /// <summary>Provides the title of the options.</summary>
    public string Title
    {
      // The getter returns the backing field directly, so it is never null once the setter has
      // run.
      get => m_title;
      protected set
      {
        // A null title is stored as an empty string, so listeners and readers never see null.
        var title = value ?? string.Empty;
        // The change notification fires only on a real change: setting the same title twice raises
        // PropertyChanged once.
        if (m_title != title)
        {
          m_title = title;
          OnPropertyChanged(nameof(Title));
        }
      }
    }
    /// <summary>
    /// Starts empty rather than null, matching what the setter stores for a null value.
    /// </summary>
    protected string m_title = string.Empty;
    /// <summary>
    /// These explicit interface members expose each typed aspect through the non-generic interface;
    /// the generic constraints make the conversion implicit.
    /// </summary>
    IToggle2WayAspect<Display.Appearance?> IOptionsGroupAspect.AppearanceAspect => AppearanceAspect;
    /// <summary>Appearance aspect.</summary>
    public TAppearance AppearanceAspect { get; protected set; }
    /// <summary>
    /// Each factory is called once, from the base constructor, and its result becomes the aspect
    /// the group drives for its whole lifetime.
    /// </summary>
    protected abstract TAppearance CreateAppearanceAspect();
    IToggle2WayAspect<Display.Font?> IOptionsGroupAspect.FontAspect => FontAspect;
    /// <summary>Font aspect.</summary>
    public TFont FontAspect { get; protected set; }
    protected abstract TFont CreateFontAspect();
    IToggle2WayAspect<Display.Color?> IOptionsGroupAspect.ErrorMessageColorAspect => ErrorMessageColorAspect;
    /// <summary>Error message color aspect.</summary>
    public TColor ErrorMessageColorAspect { get; protected set; }
    protected abstract TColor CreateErrorMessageColorAspect();
    IToggle2WayAspect<Display.Color?> IOptionsGroupAspect.ErrorMarkerColorAspect => ErrorMarkerColorAspect;
    /// <summary>Error marker color aspect.</summary>
    public TColor ErrorMarkerColorAspect { get; protected set; }
    protected abstract TColor CreateErrorMarkerColorAspect();
    IToggle2WayAspect<Display.Color?> IOptionsGroupAspect.ErrorLineColorAspect => ErrorLineColorAspect;
    /// <summary>Error line color aspect.</summary>
    public TColor ErrorLineColorAspect { get; protected set; }
    protected abstract TColor CreateErrorLineColorAspect();
    IToggle3WayAspect IOptionsGroupAspect.LineNumbersAspect => LineNumbersAspect;
    /// <summary>Line numbers aspect.</summary>
    public TBool LineNumbersAspect { get; protected set; }
    protected abstract TBool CreateLineNumbersAspect();
    IToggle3WayAspect IOptionsGroupAspect.WhiteSpacesAspect => WhiteSpacesAspect;
    /// <summary>White spaces aspect.</summary>
    public TBool WhiteSpacesAspect { get; protected set; }
    protected abstract TBool CreateWhiteSpacesAspect();
    IToggle3WayAspect IOptionsGroupAspect.WhiteSpaceIndentAspect => WhiteSpaceIndentAspect;
    /// <summary>White space indentation</summary>
    public TBool WhiteSpaceIndentAspect { get; protected set; }
    protected abstract TBool CreateWhiteSpaceIndentAspect();
    IToggle3WayAspect IOptionsGroupAspect.IndentationGuidesAspect => IndentationGuidesAspect;
    /// <summary>Indentation guides aspect.</summary>
    public TBool IndentationGuidesAspect { get; protected set; }
    protected abstract TBool CreateIndentationGuidesAspect();
    IToggle3WayAspect IOptionsGroupAspect.MiniMapAspect => MiniMapAspect;
    /// <summary>Mini map aspect.</summary>
    public TBool MiniMapAspect { get; protected set; }
    protected abstract TBool CreateMiniMapAspect();
    IToggle3WayAspect IOptionsGroupAspect.DiagnosticsAspect => DiagnosticsAspect;
    /// <summary>Diagnostics aspect.</summary>
    public TBool DiagnosticsAspect { get; protected set; }
    protected abstract TBool CreateDiagnosticsAspect();
    IToggle3WayAspect IOptionsGroupAspect.DiagnosticsErrorsAspect => DiagnosticsErrorsAspect;
    /// <summary>Diagnostics errors aspect.</summary>
    public TBool DiagnosticsErrorsAspect { get; protected set; }
    protected abstract TBool CreateDiagnosticsErrorsAspect();
    IToggle3WayAspect IOptionsGroupAspect.DiagnosticsWarningsAspect => DiagnosticsWarningsAspect;
    /// <summary>Diagnostics warnings aspect.</summary>
    public TBool DiagnosticsWarningsAspect { get; protected set; }
    protected abstract TBool CreateDiagnosticsWarningsAspect();
    IToggle3WayAspect IOptionsGroupAspect.DiagnosticsInfosAspect => DiagnosticsInfosAspect;
    /// <summary>Diagnostics infos aspect.</summary>
    public TBool DiagnosticsInfosAspect { get; protected set; }
    protected abstract TBool CreateDiagnosticsInfosAspect();
    IToggle3WayAspect IOptionsGroupAspect.DiagnosticsHintsAspect => DiagnosticsHintsAspect;
    /// <summary>Diagnostics hints aspect.</summary>
    public TBool DiagnosticsHintsAspect { get; protected set; }
    protected abstract TBool CreateDiagnosticsHintsAspect();
    IToggle3WayAspect IOptionsGroupAspect.CompletionsAspect => CompletionsAspect;
    /// <summary>Completions aspect.</summary>
    public TBool CompletionsAspect { get; protected set; }
    protected abstract TBool CreateCompletionsAspect();
    IToggle3WayAspect IOptionsGroupAspect.CompletionsWordBasedAspect => CompletionsWordBasedAspect;
    /// <summary>Completions word based aspect.</summary>
    public TBool CompletionsWordBasedAspect { get; protected set; }
    protected abstract TBool CreateCompletionsWordBasedAspect();
    IToggle3WayAspect IOptionsGroupAspect.CompletionsNestedAspect => CompletionsNestedAspect;
    /// <summary>Completions nested aspect.</summary>
    public TBool CompletionsNestedAspect { get; protected set; }
    protected abstract TBool CreateCompletionsNestedAspect();
    IToggle3WayAspect IOptionsGroupAspect.CompletionsSnippetsAspect => CompletionsSnippetsAspect;
    /// <summary>Completions snippets aspect.</summary>
    public TBool CompletionsSnippetsAspect { get; protected set; }
    protected abstract TBool CreateCompletionsSnippetsAspect();

    /// <summary>Occurs after the state of the options has changed.</summary>
    public event AspectEventHandler<IOptionsGroupAspect, OptionsChangedArgs> Changed;

    /// <summary>Initializes a new instance.</summary>
    /// <inheritdoc/>
    [DataConstructor]
    protected OptionsGroupAspect()
    {
      // These factories run inside the base constructor, before any derived constructor body, so
      // an override must not depend on fields that the derived constructor sets.
      AppearanceAspect = CreateAppearanceAspect();
      FontAspect = CreateFontAspect();
      ErrorMessageColorAspect = CreateErrorMessageColorAspect();
      ErrorMarkerColorAspect = CreateErrorMarkerColorAspect();
      ErrorLineColorAspect = CreateErrorLineColorAspect();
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
      CompletionsAspect = CreateCompletionsAspect();
      CompletionsWordBasedAspect = CreateCompletionsWordBasedAspect();
      CompletionsNestedAspect = CreateCompletionsNestedAspect();
      CompletionsSnippetsAspect = CreateCompletionsSnippetsAspect();
    }
    /// <summary>Returns whether there are any changes.</summary>
    /// <returns>True if there are changes.</returns>
    public bool HasChanges =>
      GetEditorOptions() != EditorOptions.Empty ||
      GetEditorTheme() != EditorTheme.Empty;

    /// <summary>Apply changes to the options.</summary>
    public virtual void ApplyChanges()
    {
      // The aspects are applied before the notifications so that a listener reading HasChanges, or
      // calling GetEditorOptions, sees the applied state.
      ApplyAspectChanges();
      // HasChanges is computed and has no setter of its own, so it must be announced here for
      // bound views to refresh it.
      OnPropertyChanged(nameof(HasChanges));
      // Listeners on Changed receive the Applied argument only after every aspect has been applied
      // and HasChanges has been announced.
      OnOptionsGroupChanged(OptionsChangedArgs.Applied);
    }
    /// <summary>Reset changes to the options.</summary>
    public virtual void ResetChanges()
    {
      // Resets all nineteen aspects; unlike ApplyChanges, this raises neither PropertyChanged nor
      // the Changed event, so callers that need views to refresh must notify them separately.
      AppearanceAspect.Reset();
      FontAspect.Reset();
      ErrorMessageColorAspect.Reset();
      ErrorMarkerColorAspect.Reset();
      ErrorLineColorAspect.Reset();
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
      CompletionsAspect.Reset();
      CompletionsWordBasedAspect.Reset();
      CompletionsNestedAspect.Reset();
      CompletionsSnippetsAspect.Reset();
    }
    /// <summary>Skip changes to the options.</summary>
    public virtual void SkipChanges()
    {
      // Calls Skip on all nineteen aspects and, like ResetChanges, raises no event of its own.
      AppearanceAspect.Skip();
      FontAspect.Skip();
      ErrorMessageColorAspect.Skip();
      ErrorMarkerColorAspect.Skip();
      ErrorLineColorAspect.Skip();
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
      CompletionsAspect.Skip();
      CompletionsWordBasedAspect.Skip();
      CompletionsNestedAspect.Skip();
      CompletionsSnippetsAspect.Skip();
    }
    /// <summary>Apply the changes from the aspects.</summary>
    protected virtual void ApplyAspectChanges()
    {
      // An override of this virtual method should call the base so that none of the nineteen
      // aspects is left out of an apply.
      AppearanceAspect.Apply();
      FontAspect.Apply();
      ErrorMessageColorAspect.Apply();
      ErrorMarkerColorAspect.Apply();
      ErrorLineColorAspect.Apply();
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
      CompletionsAspect.Apply();
      CompletionsWordBasedAspect.Apply();
      CompletionsNestedAspect.Apply();
      CompletionsSnippetsAspect.Apply();
    }
    /// <summary>Called after the state of the options has changed.</summary>
    /// <param name="args">Options changed args.</param>
    protected virtual void OnOptionsGroupChanged(OptionsChangedArgs args) =>
      Changed?.Invoke(this, args);

    /// <summary>Dispose of objects under full control.</summary>
    /// <param name="disposing">True if disposing.</param>
    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
      // The child aspects are disposed only on the managed path; the base class disposes its own
      // state afterwards in both cases.
      if (disposing)
      {
        AppearanceAspect.Dispose();
        FontAspect.Dispose();
        ErrorMessageColorAspect.Dispose();
        ErrorMarkerColorAspect.Dispose();
        ErrorLineColorAspect.Dispose();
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
        CompletionsAspect.Dispose();
        CompletionsWordBasedAspect.Dispose();
        CompletionsNestedAspect.Dispose();
        CompletionsSnippetsAspect.Dispose();
      }
      // Runs after the children are disposed, whether or not disposing is true.
      base.Dispose(disposing);
    }

    /// <summary>Read the aspect from the reader.</summary>
    /// <param name="reader">Data reader.</param>
    public override void Read(IReader reader)
    {
      // The base reads its own data first; the two keys below are optional, and when either is
      // missing the matching aspects keep the values their factories gave them.
      base.Read(reader);
      // Mirrors Write, which emits this key only when the options differ from EditorOptions.Empty.
      if (reader.TryRead("editorOptions", out EditorOptions options))
      {
        // Each aspect is assigned and then applied at once, so the stored value is committed as
        // soon as it is read; no PropertyChanged or Changed event is raised, unlike in
        // ApplyChanges.
        LineNumbersAspect.ValueOrDefault = options.LineNumbers;
        LineNumbersAspect.Apply();
        WhiteSpacesAspect.ValueOrDefault = options.WhiteSpaces;
        WhiteSpacesAspect.Apply();
        WhiteSpaceIndentAspect.ValueOrDefault = options.WhiteSpaceIndent;
        WhiteSpaceIndentAspect.Apply();
        IndentationGuidesAspect.ValueOrDefault = options.IndentationGuides;
        IndentationGuidesAspect.Apply();
        MiniMapAspect.ValueOrDefault = options.MiniMap;
        MiniMapAspect.Apply();
        DiagnosticsAspect.ValueOrDefault = options.Diagnostics;
        DiagnosticsAspect.Apply();
        // The four diagnostic severity toggles come from the nested DiagnoseOptions rather than
        // from the top-level options.
        DiagnosticsErrorsAspect.ValueOrDefault = options.DiagnoseOptions.Errors;
        DiagnosticsErrorsAspect.Apply();
        DiagnosticsWarningsAspect.ValueOrDefault = options.DiagnoseOptions.Warnings;
        DiagnosticsWarningsAspect.Apply();
        DiagnosticsInfosAspect.ValueOrDefault = options.DiagnoseOptions.Infos;
        DiagnosticsInfosAspect.Apply();
        DiagnosticsHintsAspect.ValueOrDefault = options.DiagnoseOptions.Hints;
        DiagnosticsHintsAspect.Apply();
        // The completion master switch comes from the top level, while the word-based, nested and
        // snippet toggles below come from the nested CompleteOptions.
        CompletionsAspect.ValueOrDefault = options.Completion;
        CompletionsAspect.Apply();
        CompletionsWordBasedAspect.ValueOrDefault = options.CompleteOptions.WordBased;
        CompletionsWordBasedAspect.Apply();
        CompletionsNestedAspect.ValueOrDefault = options.CompleteOptions.Nested;
        CompletionsNestedAspect.Apply();
        CompletionsSnippetsAspect.ValueOrDefault = options.CompleteOptions.Snippets;
        CompletionsSnippetsAspect.Apply();
      }
      // Handled independently of the options block, so a saved theme is restored even when no
      // editor options were saved.
      if (reader.TryRead("editorTheme", out EditorTheme theme))
      {
        // Follows the same assign-then-apply pattern for the five two-way aspects: appearance,
        // font and the three error colors.
        AppearanceAspect.ValueOrDefault = theme.Appearance;
        AppearanceAspect.Apply();
        FontAspect.ValueOrDefault = theme.Font;
        FontAspect.Apply();
        ErrorMessageColorAspect.ValueOrDefault = theme.ErrorMessage;
        ErrorMessageColorAspect.Apply();
        ErrorMarkerColorAspect.ValueOrDefault = theme.ErrorMarker;
        ErrorMarkerColorAspect.Apply();
        ErrorLineColorAspect.ValueOrDefault = theme.ErrorLine;
        ErrorLineColorAspect.Apply();
      }
    }
    /// <summary>Write the aspect to the writer.</summary>
    /// <param name="writer">Data writer.</param>
    public override void Write(IWriter writer)
    {
      // The base data is written first, matching the order in which Read consumes it.
      base.Write(writer);
      // The derived class builds this from the current aspect state; a result equal to
      // EditorOptions.Empty means nothing to save, and the key is omitted.
      var options = GetEditorOptions();
      // For example, when all fourteen three-way toggles are at their defaults and the options
      // equal Empty, no "editorOptions" entry is written, and on a later Read those aspects keep
      // their factory values.
      if (options != EditorOptions.Empty)
      {
        writer.Write("editorOptions", options);
      }
      // The theme is checked on its own, so a changed font alone produces an "editorTheme" entry
      // without any "editorOptions" entry.
      var theme = GetEditorTheme();
      if (theme != EditorTheme.Empty)
      {
        writer.Write("editorTheme", theme);
      }
    }
  }
}
