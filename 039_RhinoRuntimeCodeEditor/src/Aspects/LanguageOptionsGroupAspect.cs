/*
 * Collects one language's editor settings into a single options group. It holds six two-way
 * toggles for theme values (appearance, font, read-only background and three error colours) and
 * sixteen three-way toggles for editor features such as line numbers, diagnostics, hover and
 * completions. The base constructor builds every toggle through abstract factory methods, so each
 * subclass picks the concrete toggle types and also turns the toggles into EditorOptions and
 * EditorTheme snapshots. Apply, reset, skip and dispose go to every toggle in the same fixed
 * order. Persistence writes a snapshot only when it differs from its Empty value, and Read pushes
 * each stored field into its toggle and applies it at once.
 */
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Contract the rest of the editor uses to reach a language's toggles through their interface
  /// types. The two snapshot methods give the combined option and theme values built from those
  /// toggles.
  /// </summary>
  public interface ILanguageOptionsGroupAspect :
    IOptionsGroupAspect,
    IAspectWithPrefs
  {
    /// <summary>
    /// The first six properties are two-way toggles holding nullable theme values.
    /// </summary>
    IToggle2WayAspect<Appearance?> AppearanceAspect { get; }
    IToggle2WayAspect<Font?> FontAspect { get; }
    IToggle2WayAspect<Color?> BackgroundReadOnlyColorAspect { get; }
    IToggle2WayAspect<Color?> ErrorMessageColorAspect { get; }
    IToggle2WayAspect<Color?> ErrorMarkerColorAspect { get; }
    IToggle2WayAspect<Color?> ErrorLineColorAspect { get; }

    /// <summary>
    /// Three-way toggles for editor features; DiagnosticsErrors to DiagnosticsHints and
    /// CompletionsWordBased to CompletionsSnippets map to the nested DiagnoseOptions and
    /// CompleteOptions fields when read.
    /// </summary>
    IToggle3WayAspect LineNumbersAspect { get; }
    IToggle3WayAspect WhiteSpacesAspect { get; }
    IToggle3WayAspect WhiteSpaceIndentAspect { get; }
    IToggle3WayAspect IndentationGuidesAspect { get; }
    IToggle3WayAspect MiniMapAspect { get; }
    IToggle3WayAspect DiagnosticsAspect { get; }
    IToggle3WayAspect DiagnosticsErrorsAspect { get; }
    IToggle3WayAspect DiagnosticsWarningsAspect { get; }
    IToggle3WayAspect DiagnosticsInfosAspect { get; }
    IToggle3WayAspect DiagnosticsHintsAspect { get; }
    IToggle3WayAspect FormattingAspect { get; }
    IToggle3WayAspect HoverAspect { get; }
    IToggle3WayAspect CompletionsAspect { get; }
    IToggle3WayAspect CompletionsWordBasedAspect { get; }
    IToggle3WayAspect CompletionsNestedAspect { get; }
    IToggle3WayAspect CompletionsSnippetsAspect { get; }

    EditorOptions GetEditorOptions();
    EditorTheme GetEditorTheme();
  }

  /// <summary>
  /// The generic parameters let a subclass expose its own toggle types on the public properties.
  /// The explicit interface members below return the same instances typed as the interface, so both
  /// views always share one toggle object.
  /// </summary>
  public abstract class LanguageOptionsGroupAspect<TAppearance, TFont, TColor, TBool> :
    OptionsGroupAspect,
    ILanguageOptionsGroupAspect
    where TAppearance : IToggle2WayAspect<Appearance?>
    where TFont : IToggle2WayAspect<Font?>
    where TColor : IToggle2WayAspect<Color?>
    where TBool : IToggle3WayAspect
  {
    /// <summary>
    /// HasChanges and Write compare these results with EditorOptions.Empty and EditorTheme.Empty,
    /// so a subclass must return exactly those values when nothing is set, or the group will always
    /// report changes and always write data.
    /// </summary>
    public abstract EditorOptions GetEditorOptions();
    public abstract EditorTheme GetEditorTheme();

    /// <summary>
    /// Each factory is called once, from the base constructor, and its result is stored in the
    /// matching property.
    /// </summary>
    protected abstract TAppearance CreateAppearanceAspect();
    protected abstract TFont CreateFontAspect();
    protected abstract TColor CreateBackgroundReadOnlyColorAspect();
    protected abstract TColor CreateErrorMessageColorAspect();
    protected abstract TColor CreateErrorMarkerColorAspect();
    protected abstract TColor CreateErrorLineColorAspect();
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

    IToggle2WayAspect<Appearance?> ILanguageOptionsGroupAspect.AppearanceAspect => AppearanceAspect;
    /// <summary>
    /// The setter is protected, so only subclasses can swap a toggle after construction; the Apply,
    /// Reset, Skip and Dispose fan-outs always act on whatever instance is stored at that moment.
    /// </summary>
    public TAppearance AppearanceAspect { get; protected set; }

    IToggle2WayAspect<Font?> ILanguageOptionsGroupAspect.FontAspect => FontAspect;
    public TFont FontAspect { get; protected set; }

    IToggle2WayAspect<Color?> ILanguageOptionsGroupAspect.BackgroundReadOnlyColorAspect => BackgroundReadOnlyColorAspect;
    public TColor BackgroundReadOnlyColorAspect { get; protected set; }

    IToggle2WayAspect<Color?> ILanguageOptionsGroupAspect.ErrorMessageColorAspect => ErrorMessageColorAspect;
    public TColor ErrorMessageColorAspect { get; protected set; }

    IToggle2WayAspect<Color?> ILanguageOptionsGroupAspect.ErrorMarkerColorAspect => ErrorMarkerColorAspect;
    public TColor ErrorMarkerColorAspect { get; protected set; }

    IToggle2WayAspect<Color?> ILanguageOptionsGroupAspect.ErrorLineColorAspect => ErrorLineColorAspect;
    public TColor ErrorLineColorAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.LineNumbersAspect => LineNumbersAspect;
    public TBool LineNumbersAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.WhiteSpacesAspect => WhiteSpacesAspect;
    public TBool WhiteSpacesAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.WhiteSpaceIndentAspect => WhiteSpaceIndentAspect;
    public TBool WhiteSpaceIndentAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.IndentationGuidesAspect => IndentationGuidesAspect;
    public TBool IndentationGuidesAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.MiniMapAspect => MiniMapAspect;
    public TBool MiniMapAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.DiagnosticsAspect => DiagnosticsAspect;
    public TBool DiagnosticsAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.DiagnosticsErrorsAspect => DiagnosticsErrorsAspect;
    public TBool DiagnosticsErrorsAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.DiagnosticsWarningsAspect => DiagnosticsWarningsAspect;
    public TBool DiagnosticsWarningsAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.DiagnosticsInfosAspect => DiagnosticsInfosAspect;
    public TBool DiagnosticsInfosAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.DiagnosticsHintsAspect => DiagnosticsHintsAspect;
    public TBool DiagnosticsHintsAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.FormattingAspect => FormattingAspect;
    public TBool FormattingAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.HoverAspect => HoverAspect;
    public TBool HoverAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.CompletionsAspect => CompletionsAspect;
    public TBool CompletionsAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.CompletionsWordBasedAspect => CompletionsWordBasedAspect;
    public TBool CompletionsWordBasedAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.CompletionsNestedAspect => CompletionsNestedAspect;
    public TBool CompletionsNestedAspect { get; protected set; }

    IToggle3WayAspect ILanguageOptionsGroupAspect.CompletionsSnippetsAspect => CompletionsSnippetsAspect;
    public TBool CompletionsSnippetsAspect { get; protected set; }

    /// <summary>
    /// The factories are virtual calls made from the base constructor, so overrides run before the
    /// subclass constructor body. They may rely on subclass field initialisers, which C# runs
    /// first, but not on anything that body assigns.
    /// </summary>
    [DataConstructor]
    protected LanguageOptionsGroupAspect()
    {
      AppearanceAspect = CreateAppearanceAspect();
      FontAspect = CreateFontAspect();
      BackgroundReadOnlyColorAspect = CreateBackgroundReadOnlyColorAspect();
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
      FormattingAspect = CreateFormattingAspect();
      HoverAspect = CreateHoverAspect();
      CompletionsAspect = CreateCompletionsAspect();
      CompletionsWordBasedAspect = CreateCompletionsWordBasedAspect();
      CompletionsNestedAspect = CreateCompletionsNestedAspect();
      CompletionsSnippetsAspect = CreateCompletionsSnippetsAspect();
    }

    /// <summary>
    /// Computed on every read from fresh snapshots rather than stored. That is why ApplyChanges and
    /// ResetChanges raise PropertyChanged for it by hand once the toggles have changed.
    /// </summary>
    public override bool HasChanges =>
      GetEditorOptions() != EditorOptions.Empty ||
      GetEditorTheme() != EditorTheme.Empty;

    /// <summary>
    /// Toggles are applied first so that listeners reacting to the HasChanges and group
    /// notifications see the applied state; the group event carries Applied.
    /// </summary>
    public override void ApplyChanges()
    {
      ApplyAspectChanges();
      OnPropertyChanged(nameof(HasChanges));
      OnOptionsGroupChanged(OptionsChangedArgs.Applied);
    }

    /// <summary>
    /// Same order as ApplyChanges, but the group event carries Changed instead of Applied.
    /// </summary>
    public override void ResetChanges()
    {
      ResetAspectChanges();
      OnPropertyChanged(nameof(HasChanges));
      OnOptionsGroupChanged(OptionsChangedArgs.Changed);
    }

    /// <summary>
    /// Calls Skip on all 22 toggles and, unlike apply and reset, raises no HasChanges or group
    /// notification.
    /// </summary>
    public override void SkipChanges()
    {
      AppearanceAspect.Skip();
      FontAspect.Skip();
      BackgroundReadOnlyColorAspect.Skip();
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
      FormattingAspect.Skip();
      HoverAspect.Skip();
      CompletionsAspect.Skip();
      CompletionsWordBasedAspect.Skip();
      CompletionsNestedAspect.Skip();
      CompletionsSnippetsAspect.Skip();
    }

    /// <summary>
    /// Virtual so a subclass that adds toggles can extend it; an override that does not call the
    /// base leaves these 22 toggles unapplied.
    /// </summary>
    protected virtual void ApplyAspectChanges()
    {
      AppearanceAspect.Apply();
      FontAspect.Apply();
      BackgroundReadOnlyColorAspect.Apply();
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
      FormattingAspect.Apply();
      HoverAspect.Apply();
      CompletionsAspect.Apply();
      CompletionsWordBasedAspect.Apply();
      CompletionsNestedAspect.Apply();
      CompletionsSnippetsAspect.Apply();
    }

    /// <summary>
    /// Mirrors ApplyAspectChanges toggle for toggle; an override must call the base to keep these
    /// 22 toggles reset.
    /// </summary>
    protected virtual void ResetAspectChanges()
    {
      AppearanceAspect.Reset();
      FontAspect.Reset();
      BackgroundReadOnlyColorAspect.Reset();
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
      FormattingAspect.Reset();
      HoverAspect.Reset();
      CompletionsAspect.Reset();
      CompletionsWordBasedAspect.Reset();
      CompletionsNestedAspect.Reset();
      CompletionsSnippetsAspect.Reset();
    }

    /// <summary>
    /// Toggles are disposed only when disposing is true, that is from an explicit Dispose and not
    /// from a finaliser path; the base class is told in both cases.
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
    /// The base state is read first. Each key is optional: if "editorTheme" is present but
    /// "editorOptions" is missing, the sixteen feature toggles keep the values their factories gave
    /// them, and only the six theme toggles are loaded.
    /// </summary>
    public override void Read(IReader reader)
    {
      base.Read(reader);

      if (reader.TryRead("editorOptions", out EditorOptions options))
      {
        // Every loaded value is applied straight away, so data read from storage becomes the
        // applied state at once and is not left pending for ApplyChanges.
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

        // The four diagnostic levels come from the nested DiagnoseOptions value, not from
        // top-level fields of the options.
        DiagnosticsErrorsAspect.ValueOrDefault = options.DiagnoseOptions.Errors;
        DiagnosticsErrorsAspect.Apply();

        DiagnosticsWarningsAspect.ValueOrDefault = options.DiagnoseOptions.Warnings;
        DiagnosticsWarningsAspect.Apply();

        DiagnosticsInfosAspect.ValueOrDefault = options.DiagnoseOptions.Infos;
        DiagnosticsInfosAspect.Apply();

        DiagnosticsHintsAspect.ValueOrDefault = options.DiagnoseOptions.Hints;
        DiagnosticsHintsAspect.Apply();

        FormattingAspect.ValueOrDefault = options.Formatting;
        FormattingAspect.Apply();

        HoverAspect.ValueOrDefault = options.Hover;
        HoverAspect.Apply();

        CompletionsAspect.ValueOrDefault = options.Completion;
        CompletionsAspect.Apply();

        // The three completion kinds come from the nested CompleteOptions value.
        CompletionsWordBasedAspect.ValueOrDefault = options.CompleteOptions.WordBased;
        CompletionsWordBasedAspect.Apply();

        CompletionsNestedAspect.ValueOrDefault = options.CompleteOptions.Nested;
        CompletionsNestedAspect.Apply();

        CompletionsSnippetsAspect.ValueOrDefault = options.CompleteOptions.Snippets;
        CompletionsSnippetsAspect.Apply();
      }

      // The variable named colors holds the whole theme, including appearance and font as well as
      // the four colours.
      if (reader.TryRead("editorTheme", out EditorTheme colors))
      {
        AppearanceAspect.ValueOrDefault = colors.Appearance;
        AppearanceAspect.Apply();

        FontAspect.ValueOrDefault = colors.Font;
        FontAspect.Apply();

        BackgroundReadOnlyColorAspect.ValueOrDefault = colors.BackgroundReadOnly;
        BackgroundReadOnlyColorAspect.Apply();

        ErrorMessageColorAspect.ValueOrDefault = colors.ErrorMessage;
        ErrorMessageColorAspect.Apply();

        ErrorMarkerColorAspect.ValueOrDefault = colors.ErrorMarker;
        ErrorMarkerColorAspect.Apply();

        ErrorLineColorAspect.ValueOrDefault = colors.ErrorLine;
        ErrorLineColorAspect.Apply();
      }
    }

    /// <summary>
    /// The base state is written first. A snapshot equal to its Empty value is left out entirely,
    /// so a group with nothing set writes no editor keys, and Read then leaves its toggles alone on
    /// the next load.
    /// </summary>
    public override void Write(IWriter writer)
    {
      base.Write(writer);

      var options = GetEditorOptions();

      if (options != EditorOptions.Empty)
        writer.Write("editorOptions", options);

      var colors = GetEditorTheme();

      if (colors != EditorTheme.Empty)
        writer.Write("editorTheme", colors);
    }
  }
}
