using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// Description of icon colours: a palette, plus an optional filter of colour modifiers applied to
  /// every symbol colour.
  /// </summary>
  public sealed class IconsSkin : IStorable
  {
    private bool _faulted;
    #region Statics

    public static readonly IconsSkin Default = new IconsSkin(IconPalette.GrasshopperDefault, null);
    #endregion

    private const int MemoLimit = 4096;
    private const string IoPaletteKey = "Palette";
    private const string IoFilterKey = "Filter";

    private readonly Dictionary<Color, Color> _memo = new Dictionary<Color, Color>();

    #region Constructors

    public IconsSkin(IconPalette palette, Modifier[] filter)
    {
      Palette = palette ?? throw new ArgumentNullException(nameof(palette));
      // The array is cloned so later changes by the caller cannot bypass the checks below. Null
      // means no filter.
      Filter = filter is null ? Array.Empty<Modifier>() : (Modifier[]) filter.Clone();
      foreach (Modifier modifier in Filter)
      {
        if (modifier is null)
          throw new ArgumentException("Modifiers may not be null.", nameof(filter));

        // Only colour modifiers are accepted, so each step turns a colour into a colour.
        if (modifier.Kind != PropertyType.Colour)
          throw new ArgumentException("An icon filter is made of colour modifiers only.", nameof(filter));
      }

      // no function at all when there is nothing to do
      if (Filter.Length != 0)
        ColourFilter = Process;
    }
    #endregion

    #region Properties

    public IconPalette Palette { get; }

    /// <summary>
    /// Colour modifiers applied in turn to every symbol colour; each one sees the result of the one
    /// before it.
    /// </summary>
    public Modifier[] Filter { get; }

    public bool HasFilter => Filter.Length != 0;

    /// <summary>
    /// The filter as a colour function, or null while there is nothing to apply.
    /// </summary>
    public Func<Color, Color> ColourFilter { get; }
    #endregion

    #region Methods

    /// <summary>
    /// Runs a symbol colour through <see cref="Filter"/>. A filter that fails is switched off rather
    /// than tried again. Results are memoised; the memo is cleared once it reaches its limit.
    /// </summary>
    public Color Process(Color colour)
    {
      // Once a filter fails, every colour passes through unchanged for the life of this instance.
      if (Filter.Length == 0 || _faulted)
        return colour;

      // The lock is not held while modifiers run, so two threads may compute the same colour. Both
      // give the same result, and the later write wins.
      lock (_memo)
      {
        if (_memo.TryGetValue(colour, out Color cached))
          return cached;
      }

      Color result;
      try
      {
        SkinValue value = SkinValue.From(colour);
        foreach (Modifier modifier in Filter)
          value = modifier.Apply(value, Unresolvable);

        result = value.ToEto();
      }
      catch (Exception e)
      {
        _faulted = true;
        Logger.Add(e, "IconsSkin.Process(): the icon filter '" + SkinDefinitionText.WriteFilter(Filter) + "' is switched off.");
        return colour;
      }

      lock (_memo)
      {
        // At the limit the whole memo is dropped, not trimmed. The first colour after that starts
        // it afresh.
        if (_memo.Count >= MemoLimit)
          _memo.Clear();

        _memo[colour] = result;
      }

      return result;
    }

    private static SkinValue Unresolvable(PropertyId id) => throw new InvalidOperationException(
      "The icon filter still refers to " + SkinProperties.ToToken(id) + "; references have to be resolved when the skin is built.");

    public IconsSkin WithPalette(IconPalette palette)
    {
      // The same palette keeps this instance and its memo. WithFilter always builds a new one.
      if (Palette.Equals(palette))
        return this;

      return new IconsSkin(palette, Filter);
    }

    public IconsSkin WithFilter(Modifier[] filter) => new IconsSkin(Palette, filter);

    public IconsSkin Interpolate(IconsSkin other, float factor)
    {
      if (factor.Equals(0.0f))
        return this;

      if (factor.Equals(1.0f))
        return other;

      // Every palette colour blends on its own; 22 fields must be listed here when the palette
      // gains one.
      static Color Blend(Color source, Color target, float f) => source.MoveTo(target, f);

      IconPalette a = Palette;
      IconPalette b = other.Palette;
      IconPalette result = new IconPalette(
        selected: Blend(a.Selected, b.Selected, factor),
        unselected: Blend(a.Unselected, b.Unselected, factor),
        hint: Blend(a.Hint, b.Hint, factor),
        success: Blend(a.Success, b.Success, factor),
        warning: Blend(a.Warning, b.Warning, factor),
        error: Blend(a.Error, b.Error, factor),
        analysis: Blend(a.Analysis, b.Analysis, factor),
        analysisDark: Blend(a.AnalysisDark, b.AnalysisDark, factor),
        analysisLight: Blend(a.AnalysisLight, b.AnalysisLight, factor),
        analysisShine: Blend(a.AnalysisShine, b.AnalysisShine, factor),
        input: Blend(a.Input, b.Input, factor),
        inputDark: Blend(a.InputDark, b.InputDark, factor),
        inputLight: Blend(a.InputLight, b.InputLight, factor),
        inputShine: Blend(a.InputShine, b.InputShine, factor),
        output: Blend(a.Output, b.Output, factor),
        outputDark: Blend(a.OutputDark, b.OutputDark, factor),
        outputLight: Blend(a.OutputLight, b.OutputLight, factor),
        outputShine: Blend(a.OutputShine, b.OutputShine, factor),
        symbolic: Blend(a.Symbolic, b.Symbolic, factor),
        symbolicDark: Blend(a.SymbolicDark, b.SymbolicDark, factor),
        symbolicLight: Blend(a.SymbolicLight, b.SymbolicLight, factor),
        symbolicShine: Blend(a.SymbolicShine, b.SymbolicShine, factor)
      );

      // a filter is a step, not something to blend; appears at the middle of the interpolation
      Modifier[] filter = factor < 0.5f ? Filter : other.Filter;
      return new IconsSkin(result, filter);
    }
    #endregion

    #region IO

    void IStorable.Store(IWriter writer)
    {
      writer.Storable(IoPaletteKey, Palette);
      // The filter is saved as definition text and parsed back on load, so only what that text can
      // express survives.
      writer.String(IoFilterKey, SkinDefinitionText.WriteFilter(Filter));
    }

    /// <summary>
    /// A filter that cannot be parsed loads as empty with a warning, so the rest of the skin still
    /// loads.
    /// </summary>
    public IconsSkin(IReader reader) : this(
      palette: reader.Storable<IconPalette>(IoPaletteKey),
      filter: ReadFilter(reader))
    {
    }

    private static Modifier[] ReadFilter(IReader reader)
    {
      string filter = reader.String(IoFilterKey);
      if (SkinDefinitionText.TryParseFilter(filter, out Modifier[] modifiers, out string complaint))
        return modifiers;

      Logger.Add(Level.Warning, "Icon filter '" + filter + "' could not be read and is ignored: " + complaint);
      return Array.Empty<Modifier>();
    }
    #endregion
  }
}
