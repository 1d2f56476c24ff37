/*
 * Implements an interactive numeric slider that holds one or more decimal values inside a bounded
 * UiNumber range, optionally tied to named preset values. Values live in a Plurality whose Changed
 * event runs ValuesChangedHandler, which mirrors the current value into Limits and clears the
 * layout so that the next PerformLayout rebuilds the rail, preset ticks and grips from Bounds. The
 * static RenderStandard painters draw only from that layout, and measured sizes are cached in
 * SizeF fields that size-affecting setters clear before raising SliderDisplayChanged. The nested
 * SliderResponsive turns mouse, wheel and key input into new values by projecting the pointer onto
 * the rail laid out by the last PerformLayout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Collections;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.UI.Slider;

public sealed class Slider : IResponsive, IBundleAware
{
  public Slider() : this(new UiNumber(2, 0.5m, 0m, 1m))
  {
  }
  
  public Slider(UiNumber number)
    : this(number, null)
  {
  }

  /// <summary>
  /// Validation runs before any state is set, and Limits is assigned before the first Values.Assign
  /// so that Preprocess clamps against the range just passed in.
  /// </summary>
  public Slider(UiNumber number, NonLinearTicks? nonLinearity)
  {
    ValidateNumber(number);
    ValidateNonLinearity(number, nonLinearity);
    Limits = number;
    NonLinearity = nonLinearity;

    Values = new Plurality<decimal>(
      null, Average, Preprocess);
    Values.Assign(number.Value);

    // The handler is subscribed only after the first Assign because it calls Layout.Clear, and
    // Layout is not created until further down this constructor.
    Values.Changed += ValuesChangedHandler;
    _format = "{0}";
    GripDisplay = GripShape.Label;
    RailDisplay = SliderRailDisplay.Simple;
    // If reading the system colour throws, a fixed orange is used instead.
    try {GripColour = SystemColors.ControlBackground;}
    catch {GripColour = OpenColor.Orange5;}
    // Bounds is set while Responder is still null, which is why the Bounds setter checks Responder
    // before using it.
    Bounds = new RectangleF(0,0, 100, 20);

    Layout = new SliderLayout();
    Bundle = new Bundle<Slider>(this);

    // The concrete SliderResponsive is kept privately so RenderStandardPopup can read its Popup
    // animation; Responder exposes the same object as Responses.
    _response = new SliderResponsive(this);
    Responder = _response;
  }

  /// <summary>
  /// Gives every entry the same weight of 1/n and sums, e.g. {0.2, 0.4} gives weight 0.5 and 0.1 +
  /// 0.2 = 0.3. An empty array makes decimal.One / 0 throw DivideByZeroException, so callers must
  /// supply at least one value.
  /// </summary>
  private static decimal Average(decimal[] decimals)
  {
    var weight = decimal.One / decimals.Length;
    var avg = default(decimal);
    for (var i = 0; i < decimals.Length; i++) avg += weight * decimals[i];
    return avg;
  }
  /// <summary>
  /// Handed to the Values Plurality in the constructor as its value hook: the value is first
  /// clamped through Limits.ProcessValue and, only while PresetRestrict is on, replaced by the
  /// nearest preset.
  /// </summary>
  private decimal Preprocess(decimal value)
  {
    // Clamp to limits
    value = Limits.ProcessValue(value);
    // Snap to presets
    if (PresetRestrict)
      NearestPreset(value, out value);
    return value;
  }

  /// <summary>
  /// Both limits are required because later range arithmetic (percentages, rail positions, drag
  /// mapping) divides by or multiplies with Upper - Lower.
  /// </summary>
  private static void ValidateNumber(UiNumber number)
  {
    if (number == null) throw new ArgumentNullException(nameof(number));
    if (!number.HasLowerLimit)
      throw new ArgumentException("Slider numbers must have lower limits.");
    if (!number.HasUpperLimit)
      throw new ArgumentException("Slider numbers must have upper limits.");
  }
  /// <summary>
  /// A null non-linearity is accepted; otherwise its MaximumTick must equal the tick count of the
  /// limits it is paired with.
  /// </summary>
  private static void ValidateNonLinearity(UiNumber number, NonLinearTicks? ticks)
  {
    if (ticks == null) return;
    if (!number.HasLowerLimit || !number.HasUpperLimit)
      throw new ArgumentException("Slider non-linearity may only be applied to sliders with lower and upper limits.");
    if (ticks.MaximumTick != number.Ticks)
      throw new ArgumentException("The maximum linear tick index in the slider non-linearity must be equal to the number of ticks in the limits.");
  }

  public event EventHandler<SliderEventArgs>? SliderValueChanged;
  public event EventHandler<SliderEventArgs>? SliderDisplayChanged;

  /// <summary>
  /// Any value change invalidates the grip layout. Limits.Value is kept in step with the values so
  /// keyboard and wheel stepping, which start from Limits, begin at the current value.
  /// </summary>
  private void ValuesChangedHandler(object? sender, PluralityEventArgs<decimal> e)
  {
    Layout.Clear();
    switch (e.Plurality.State)
    {
      // With no values the limits fall back to the midpoint of the range.
      case PluralityState.Empty:
        Limits = Limits.WithNormalisedValue(0.5m);
        break;
      case PluralityState.Singular:
        Limits = Limits.WithValue(e.Plurality[0]);
        Icon?.MoveState((double)e.Plurality[0], IconKey,
          Duration.Abrupt);
        break;
      case PluralityState.Plural:
        // Several values are represented in Limits by their average.
        Limits = Limits.WithValue(e.Plurality.Average);
        Icon?.MoveState((double)e.Plurality.Average, IconKey,
          Duration.Abrupt);
        break;
      default:
        throw new ArgumentOutOfRangeException();
    }
    // Raised after Limits has been updated, so listeners see the new value there.
    SliderValueChanged?.Invoke(this, new SliderEventArgs(this));
  }

  public Plurality<decimal> Values { get; }
  public UiNumber Limits { get; private set; }

  /// <summary>
  /// Replaces the range and re-assigns its value; the existing NonLinearity must still match the
  /// new tick count or an ArgumentException is thrown before anything changes.
  /// </summary>
  public void SetLimits(UiNumber number)
  {
    ValidateNumber(number);
    ValidateNonLinearity(number, NonLinearity);
    
    // Limits changes before Values.Assign so the Preprocess clamp uses the new range rather than
    // the old one.
    Limits = number;
    Values.Assign(number.Value);
    ClearCaches();
    SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
  }

  private Bundle<Slider> _bundle;
  public Bundle<Slider> Bundle
  {
    get => _bundle;
    // Rejects null and ignores re-assigning the same bundle; caches are cleared because
    // BundleGripSize is a union over the bundle's members.
    internal set
    {
      if (value == null) throw new ArgumentNullException(nameof(value));
      if (value == _bundle) return;
      _bundle = value;
      ClearCaches();
      SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
    }
  }

  /// <summary>
  /// Every bundle member except this one, compared by reference.
  /// </summary>
  public IEnumerable<Slider> BundledSliders
  {
    get
    {
      foreach (var slider in Bundle.Objects)
        if (this != slider)
          yield return slider;
    }
  }

  private GripShape _gripDisplay;
  /// <summary>
  /// Changing the grip shape changes ImpliedGripSize, CornerRadius and SlabThickness, hence the
  /// cache clear.
  /// </summary>
  public GripShape GripDisplay
  {
    get => _gripDisplay;
    set
    {
      if (_gripDisplay == value) return;
      _gripDisplay = value;
      ClearCaches();
      SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
    } 
  }
  
  private SliderRailDisplay _railDisplay;
  public SliderRailDisplay RailDisplay
  {
    get => _railDisplay;
    set
    {

      if (_railDisplay == value) return;
      
      _railDisplay = value;
      ClearCaches();
      SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
    }
  }

  public NonLinearTicks? NonLinearity { get; }

  private Font? _font;
  public Font Font
  {
    // A null font means SliderLayout.DefaultFont, so assigning null restores the default. The
    // setter raises its event even when the value is unchanged.
    get => _font ?? SliderLayout.DefaultFont;
    set 
    { 
      _font = value; 
      ClearCaches();
      SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this)); 
    }
  }

  private string _format;
  public string Format
  {
    get => _format;
    set
    {
      // Null is stored as an empty string so the Equals call below never runs on null.
      if (value == null) value = string.Empty;
      if (_format.Equals(value)) return;
      _format = value;
      ClearCaches();
      SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
    }
  }
  public Func<decimal, string>? CustomFormatting { get; set; }
    
  private Color _gripColour;
  /// <summary>
  /// Colour changes affect no measured size, so no caches are cleared here or in BackColour.
  /// </summary>
  public Color GripColour
  {
    get => _gripColour;
    set
    {
      if (_gripColour.Equals(value)) return;
      _gripColour = value;
      SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
    }
  }

  private Color _backColour;
  public Color BackColour
  {
    get => _backColour;
    set
    {
      if (_backColour.Equals(value)) return;
      _backColour = value;
      SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
    }
  }

  private IIcon? _icon;
  public IIcon? Icon
  {
    get => _icon;
    set
    {
      if (ReferenceEquals(value, _icon)) return;
      _icon = value;
      ClearCaches();
      SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
    }
  }

  private string? _iconKey;
  public string? IconKey
  {
    get => _iconKey;
    set
    {
      // Cheap reference check first, then an ordinal text comparison.
      if (ReferenceEquals(_iconKey, value)) return;
      if (string.Equals(value, _iconKey, StringComparison.Ordinal)) return;
      _iconKey = value;
      ClearCaches();
      SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
    }
  }

  // The collection of predefined values
  private readonly SortedList<decimal, string?> _presets =  new SortedList<decimal, string?>();

  /// <summary>
  /// SortedList keeps keys ascending, so presets come out from lowest to highest value;
  /// PreviousPreset and NextPreset rely on that order.
  /// </summary>
  public IEnumerable<decimal> PresetValues
  {
    get
    {
      foreach (var value in _presets.Keys)
        yield return value;
    }
  }
  public IEnumerable<string?> PresetNames
  {
    get
    {
      foreach (var value in _presets.Values)
        yield return value;
    }
  }
  public int PresetCount => _presets.Count;

  public bool NearestPreset(decimal locus, out decimal preset) => NearestPreset(locus, out preset, out _);
  /// <summary>
  /// Returns false and echoes locus when there are no presets. Otherwise starts at the lowest
  /// preset and only replaces it on a strictly smaller distance, so ties go to the lower value:
  /// presets 0.2 and 0.6 with locus 0.4 give 0.2.
  /// </summary>
  public bool NearestPreset(decimal locus, out decimal preset, out string? name)
  {
    if (_presets.Count == 0)
    {
      preset = locus;
      name = null;
      return false;
    }
    preset = _presets.Keys[0];
    name = _presets.Values[0];
    if (_presets.Count == 1) return true;

    var best = Math.Abs(locus - preset);
    foreach (var pair in _presets)
    {
      var cur = Math.Abs(locus - pair.Key);
      if (cur < best)
      {
        best = cur;
        preset = pair.Key;
        name = pair.Value;
      }
    }
    return true;
  }
  
  public bool PreviousPreset(decimal locus, out decimal preset) => PreviousPreset(locus, out preset, out _);
  /// <summary>
  /// Scans from the top down for the first key strictly below locus, which is the greatest such
  /// key; with presets {0, 0.5, 1} and locus 0.5 the result is 0. Returns false with locus
  /// unchanged when none lies below.
  /// </summary>
  public bool PreviousPreset(decimal locus, out decimal preset, out string? name)
  {
    preset = locus;
    name = null;
    for (var i = _presets.Count - 1; i >= 0; i--)
      if (_presets.Keys[i] < locus)
      {
        preset = _presets.Keys[i];
        name = _presets.Values[i];
        return true;
      }
    return false;
  }
  public bool NextPreset(decimal locus, out decimal preset) => NextPreset(locus, out preset, out _);
  /// <summary>
  /// Mirror of PreviousPreset: the smallest key strictly above locus, or false with locus echoed.
  /// </summary>
  public bool NextPreset(decimal locus, out decimal preset, out string? name)
  {
    preset = locus;
    name = null;
    for (var i = 0; i < _presets.Count; i++)
      if (_presets.Keys[i] > locus)
      {
        preset = _presets.Keys[i];
        name = _presets.Values[i];
        return true;
      }
    return false;
  }

  /// <summary>
  /// With PresetRestrict the nearest preset is always taken; otherwise only within a distance
  /// equivalent to four screen pixels along the rail.
  /// </summary>
  public bool SnapToPreset(decimal locus, out decimal result)
  {
    result = locus;
    if (_presets.Count == 0) return false;
    if (NearestPreset(locus, out var preset))
    {
      if (PresetRestrict) // snap always
      {
        result = preset;
        return true;
      }
      // Value units per pixel of rail at the current zoom, times four. A rail of 100 px at zoom 1
      // over a range of 0 to 1 gives 0.01 * 4 = 0.04. Layout.Zoom is set by RenderCustom, and
      // LayoutRail keeps the rail at least 0.02 long.
      var threshold = (Limits.Upper - Limits.Lower)
        / (decimal)Layout.Rail0.Distance(Layout.Rail1)
        / (decimal)Layout.Zoom * 4;
      if (Math.Abs(preset - locus) <= threshold)
      {
        result = preset;
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Blank or null names are normalised to empty, the same way AddPreset stores them, so
  /// IsPreset(null) matches presets added without a name.
  /// </summary>
  public bool IsPreset(string? name)
  {
    if (string.IsNullOrWhiteSpace(name))
      name = string.Empty;
    foreach (var entry in _presets.Values)
      if (entry.Equals(name, StringComparison.Ordinal))
        return true;
    return false;
  }
  public bool IsPreset(decimal value)
  {
    foreach (var entry in _presets.Keys)
      if (entry.Equals(value))
        return true;
    return false;
  }
  /// <summary>
  /// Removes every preset with this name, not just the first; walking backwards keeps RemoveAt from
  /// shifting entries that have not been checked yet.
  /// </summary>
  public bool RemovePreset(string? name)
  {
    if (string.IsNullOrWhiteSpace(name))
      name = string.Empty;
    var count = PresetCount;
    for (var i = _presets.Count - 1; i >= 0; i--)
      if (_presets.Values[i].Equals(name, StringComparison.Ordinal))
        _presets.RemoveAt(i);
    // Comparing the count before and after tells whether anything was removed, so events fire only
    // on a real change.
    if (count > PresetCount)
    {
      ClearCaches();
      SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
      return true;
    }
    return false;
  }
  /// <summary>
  /// Keys are unique, so at most one entry can match.
  /// </summary>
  public bool RemovePreset(decimal value)
  {
    for (var i = 0; i < _presets.Count; i++)
      if (_presets.Keys[i].Equals(value))
      {
        _presets.RemoveAt(i);
        ClearCaches();
        SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
        return true;
      }
    return false;
  }
  public void AddPreset(decimal value) => AddPreset(value, string.Empty);
  /// <summary>
  /// Values must be unique; a second preset at the same value throws instead of replacing the
  /// first.
  /// </summary>
  public void AddPreset(decimal value, string? name)
  {
    if (string.IsNullOrWhiteSpace(name)) name = string.Empty;
    if (_presets.ContainsKey(value))
      throw new ArgumentException("Preset with that value is already defined.");
    _presets.Add(value, name);
    ClearCaches();
    SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
  }

  private bool _restrictToPresets;
  /// <summary>
  /// Switching restriction on immediately moves existing values onto presets; switching it off
  /// leaves values where they are.
  /// </summary>
  public bool PresetRestrict
  {
    get => _restrictToPresets;
    set
    {
      if (_restrictToPresets == value) return;
      _restrictToPresets = value;
      PullAllValuesToPresets();
    }
  }

  /// <summary>
  /// Works on a copy of all values; since restriction is on, SnapToPreset always succeeds when
  /// presets exist, and the final Assign also passes each value through Preprocess.
  /// </summary>
  private void PullAllValuesToPresets()
  {
    if (!_restrictToPresets) return;
    if (Values.State == PluralityState.Empty) return;
    var values = Values.AllValues.ToArray();
    for (var i = 0; i < values.Length; i++)
      if (SnapToPreset(values[i], out var preset))
        values[i] = preset;
    Values.Assign(values);
  }

  /// <summary>
  /// SizeF.Empty marks a cache as not yet computed, so a size that really measures as empty is
  /// recomputed on every access.
  /// </summary>
  private void ClearCaches()
  {
    _cacheImpliedGripSize = SizeF.Empty;
    _cacheMeasuredTextSize = SizeF.Empty;
    _cacheSharedBundleSize = SizeF.Empty;
  }

  private SizeF _cacheImpliedGripSize = SizeF.Empty;
  private SizeF _cacheMeasuredTextSize = SizeF.Empty;

  private SizeF _cacheSharedBundleSize = SizeF.Empty;

  /// <summary>
  /// Measures the widest possible numeric label, by trying the formatted range with every digit 0
  /// to 9, together with every preset name.
  /// </summary>
  internal SizeF MeasuredTextSize
  {
    get
    {
      if (_cacheMeasuredTextSize.IsEmpty)
      {
        var strings = new List<string>(10 + _presets.Count);
        strings.AddRange(CreateDigitStrings());
        strings.AddRange(_presets.Values);

        // Width is truncated to whole pixels before 8 are added; height is truncated too.
        _cacheMeasuredTextSize = strings.LargestSize(Font);
        
        // Add some horizontal breathing room so the text doesn't feel uncomfortable.
        _cacheMeasuredTextSize = new SizeF(
          (int)_cacheMeasuredTextSize.Width + 8,
          (int)_cacheMeasuredTextSize.Height);
      }

      return _cacheMeasuredTextSize;
    }
  }

  /// <summary>
  /// Knob grips have a fixed 12 by 12 size, matching the radius-6 disc drawn by RenderStandardGrip.
  /// </summary>
  internal SizeF ImpliedGripSize
  {
    get
    {
      if (_cacheImpliedGripSize.IsEmpty)
      {
        if (GripDisplay == GripShape.Knob)
          _cacheImpliedGripSize = new SizeF(12, 12);

        else if (Icon != null)
        {
          // Force a nice square aspect ratio, but scale for text.
          var dim = Math.Min(Bounds.Width, Bounds.Height);
          _cacheImpliedGripSize = new SizeF(dim,dim);
        }

        // If either bar, label or expr, we want to size the same
        // so that mixed bundles of differing slider types 
        // have grips that are all at least as big as text.
        else _cacheImpliedGripSize = MeasuredTextSize;
      }

      return _cacheImpliedGripSize;
    }
  }

  /// <summary>
  /// Combines every bundled slider's ImpliedGripSize through Bundle.Union so all sliders in a
  /// bundle lay out with the same grip size.
  /// </summary>
  internal SizeF BundleGripSize
  {
    get
    {
      if (_cacheSharedBundleSize.IsEmpty)
        _cacheSharedBundleSize = Bundle.Union(s => s.ImpliedGripSize);
      
      return _cacheSharedBundleSize;
    }
  }

  /// <summary>
  /// Builds every supported representation and lets Format choose: {0} limits-formatted number, {1}
  /// percent text, {2} raw value, {3} fraction of range, {4} rounded percent, {5} non-linear index,
  /// {6} custom text. Value 0.25 in 0 to 1 yields {1} = "25%" and {3} = 0.25.
  /// </summary>
  public string FormatValue(decimal value)
  {
    var percent = (value - Limits.Lower) / (Limits.Upper - Limits.Lower);
    // decimal.Round rounds halves to even, so 12.5 percent becomes 12.
    var percentRounded = decimal.Round(100 * percent);

    var numberText = Limits.FormatValue(value);
    var percentText = string.Format("{0:0}%", percentRounded);
    var indexText = numberText;
    // Without a non-linearity the index text is the normal number text, and likewise for custom
    // text without a formatter, so those placeholders always produce something.
    if (NonLinearity != null)
      indexText = NonLinearity.Map(Limits.WithValue(value).Tick).ToString();
    var customText = numberText;
    if (CustomFormatting != null)
      customText = CustomFormatting(value);
      
    try
    {
      // If string.Format throws for this format string, the raw format string itself is returned.
      return string.Format(Format,  
        numberText,
        percentText,
        value,
        percent,
        percentRounded,
        indexText,    // according to non-linear mapping.
        customText);  // according to custom formatter.
    }
    catch {return Format;}
  }

  /// <summary>
  /// Takes the longer formatted limit and makes ten copies with every digit replaced by one digit,
  /// e.g. "-10.5" becomes "-00.0" through "-99.9", so the widest glyph mix is measured.
  /// </summary>
  private string[] CreateDigitStrings()
  {
    var lower = FormatValue(Limits.Lower);
    var upper = FormatValue(Limits.Upper);
    var longest = lower.Length > upper.Length ? lower : upper;
    var strings = new string[10];
    for (var i = 0; i < strings.Length; i++)
    {
      var chars = longest.ToCharArray();
      var digit = i.ToString()[0];
      for (var j = 0; j < chars.Length; j++)
        if (char.IsDigit(chars[j])) chars[j] = digit;
      strings[i] = new string(chars);
    }
    return strings;
  }

  internal SliderLayout Layout { get; }

  /// <summary>
  /// Recomputes the shared bundle grip size on every call; if another bundle member's size changed,
  /// the layout is discarded even though this slider's own values did not change.
  /// </summary>
  public void PerformLayout()
  {
    var newSharedBundleGripSize = Bundle.Union(s => s.ImpliedGripSize);
    if (!newSharedBundleGripSize.Equals(_cacheSharedBundleSize))
    {
      Layout.Clear();     
    }

    _cacheSharedBundleSize = newSharedBundleGripSize;

    // The layout is rebuilt only when empty. Rail comes first because presets and grips are
    // positioned along Rail0 to Rail1.
    if (Layout.IsEmpty)
    {
      Layout.Clear();
      Layout.Bounds = Bounds;

      LayoutRail();
      LayoutPresets();
      LayoutGrips();
    }
  }

  /// <summary>
  /// Insets the rail by half the shared grip width at each end so end grips stay inside Bounds:
  /// width 100 with grip width 30 gives a rail from 15 to 85.
  /// </summary>
  private void LayoutRail()
  {
    var left = Layout.Bounds.Left + 0.5f * BundleGripSize.Width;
    var right = Layout.Bounds.Right - 0.5f * BundleGripSize.Width;
    // When the bounds are narrower than a grip, the rail collapses to the midpoint and is widened
    // to 0.02 so its length never reaches zero.
    if (left > right)
    {
      left = 0.5f * left + 0.5f * right;
      right = left;
      left -= 0.01f;
      right += 0.01f;
    }

    var y = Layout.Bounds.MiddleY;
    Layout.Rail0 = new PointF(left, y);
    Layout.Rail1 = new PointF(right, y);
  }

  private void LayoutPresets()
  {
    var lower = Limits.Lower;
    var upper = Limits.Upper;

    var rail0 = Layout.Rail0;
    var rail1 = Layout.Rail1;

    var railVec = rail0.SizeTo(rail1);
    foreach (var value in _presets.Keys)
    {
      // Presets at or beyond either limit get no tick; the rail end dots already mark those
      // positions.
      if (value <= lower) continue;
      if (value >= upper) continue;
      // Linear position along the rail, e.g. 2.5 in a range of 0 to 10 gives t = 0.25.
      var t = (float)(value - lower) / (float)(upper - lower);
      Layout.Presets.Add(rail0 + t * railVec);
    }
    
  }
  
  private void LayoutGrips()
  {
    var bounds = Layout.Bounds;
    var gripSize = BundleGripSize;
    // Knobs use their own size rather than the bundle size; label and bar grips take the full
    // bounds height.
    switch (GripDisplay)
    {
      case GripShape.Knob:
        gripSize = ImpliedGripSize;
        break;
      case GripShape.Label:
      case GripShape.Bar:
        gripSize.Height = bounds.Height;
        break;
    }

    var invRange = 1f / (float)(Limits.Upper - Limits.Lower);

    // Grips are Active only when there is exactly one value; several values are laid out as
    // Ambiguous.
    var gripState = Values.State == PluralityState.Singular ? GripState.Active : GripState.Ambiguous;
    
    foreach (var value in Values.Values)
    {
      
      // Values outside the range are pinned to the rail ends.
      var t = (float)(value - Limits.Lower) * invRange;
      t = t.Clip(0f, 1f);
      var locus = Layout.Rail0 + t * (Layout.Rail1 - Layout.Rail0);

      var gripBounds = RectangleF.FromCenter(locus, gripSize);
      // Grip rectangles always span the full bounds height, with the interior giving up
      // SlabThickness at the bottom.
      gripBounds = RectangleF.FromSides(gripBounds.Left, bounds.Top, gripBounds.Right, bounds.Bottom);
      var gripInterior = gripBounds.AdjustSides(0, 0, 0, -SlabThickness);

      // A bar grip extends from the left edge of the bounds to the grip, drawing as a filled bar.
      if (GripDisplay == GripShape.Bar)
      {
        gripBounds = RectangleF.FromSides(bounds.Left, gripBounds.Top, gripBounds.Right, gripBounds.Bottom);
      }

      Layout.Grips.Add(new GripLayout(locus, gripBounds, gripInterior, value, gripState));
    }
  }

  private RectangleF _bounds;
  public RectangleF Bounds
  {
    get => _bounds;
    set
    {
      // Also updates the responder's hit region; the null check covers the first assignment in the
      // constructor.
      if (_bounds.Equals(value)) return;
      _bounds = value;
      if (Responder != null)
        Responder.RegionBoundary = value;
      ClearCaches();
      SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
    } 
  }

  public float CornerRadius =>
    GripDisplay == GripShape.Knob ? 6 : 2;

  /// <summary>
  /// NaN means no explicit thickness: knobs default to 1 and other shapes to 2. Assigning NaN
  /// restores the default.
  /// </summary>
  private float _slabThickness = float.NaN;
  public float SlabThickness
  {
    get
    {
      if (!float.IsNaN(_slabThickness))
        return _slabThickness;
      
      return GripDisplay == GripShape.Knob ? 1 : 2;
    }
    set => _slabThickness = value;
  }

  public Responses? Responder { get; }

  public void Draw(Context context) => RenderCustom(context);

  /// <summary>
  /// Any painter left null uses the standard one. Layout is refreshed first, and the context zoom
  /// is stored for SnapToPreset's pixel threshold.
  /// </summary>
  public void RenderCustom(Context context,
    Action<Context, Slider>? drawBack = null,
    Action<Context, Slider>? drawRail = null,
    Action<Context, Slider>? drawGrip = null,
    Action<Context, Slider>? drawText = null,
    Action<Context, Slider>? drawPopup = null)
  {
    PerformLayout();
    Layout.Zoom = context.Zoom;

    drawBack ??= RenderStandardBack;
    drawRail ??= RenderStandardRail;
    drawGrip ??= RenderStandardGrip;
    drawText ??= RenderStandardText;
    drawPopup ??= RenderStandardPopup;

    // Painter's order: later layers draw over earlier ones.
    drawBack(context, this);
    drawRail(context, this);
    drawGrip(context, this);
    drawText(context, this);
    drawPopup(context, this);
  }

  public static void RenderStandardBack(Context context, Slider slider)
  {
    // A fully transparent back colour draws nothing.
    if (slider.BackColour.A <= 0f) return;
    using (var path = slider.Bounds.ToRoundedRectangle(3f))
      context.Graphics.FillPath(slider.BackColour, path);
  }

  public static void RenderStandardRail(Context context, Slider slider)
  {
    var rail0 = (PointF)slider.Layout.Rail0.ToPoint();
    var rail1 = (PointF)slider.Layout.Rail1.ToPoint();

    switch (slider.RailDisplay)
    {
      case SliderRailDisplay.Simple:
      case SliderRailDisplay.Dashed:
        var lineColour = new Color(0f, 0f, 0f, 0.5f);
        using (var pen = new Pen(lineColour, 1f))
        {
          pen.LineCap = PenLineCap.Square;
          if (slider.RailDisplay == SliderRailDisplay.Dashed)
            pen.SetDash(new[] { 2f, 2f });
          context.Graphics.DrawLine(pen, rail0, rail1);
        }
        context.Graphics.FillCircle(lineColour, new CircleF(rail0, 2f));
        context.Graphics.FillCircle(lineColour, new CircleF(rail1, 2f));

        foreach (var preset in slider.Layout.Presets)
        {
          // Ticks at the exact x of either rail end are skipped because the end dots cover that
          // spot.
          if (preset.X.Equals(rail0.X)) continue;
          if (preset.X.Equals(rail1.X)) continue;
          context.Graphics.DrawLine(lineColour, preset.X, preset.Y - 2f, preset.X, preset.Y + 2f);
        }
        break;

      // Etched rails are a dark line with a light line one pixel below, and show no preset ticks
      // or end dots.
      case SliderRailDisplay.Etched:
        var shadow = new Color(0f, 0f, 0f, 0.3f);
        var highlight = new Color(1f, 1f, 1f, 0.4f);
        var offset = new SizeF(0f, 1f);
        context.Graphics.DrawLine(shadow, rail0, rail1);
        context.Graphics.DrawLine(highlight, rail0 + offset, rail1 + offset);
        break;
    }
  }

  /// <summary>
  /// Each grip's colour is faded by the opacity resolved for its state.
  /// </summary>
  public static void RenderStandardGrip(Context context, Slider slider)
  {
    switch (slider.GripDisplay)
    {
      case GripShape.Knob:
        foreach (var grip in slider.Layout.Grips)
        {
          var shade = new Shade(slider.GripColour).Fade(grip.ResolveOpacity(context));
          var disc = new DiscF(new CircleF(grip.Locus, 6f), slider.SlabThickness);
          context.Graphics.DrawShape(disc, shade);
        }
        break;

      case GripShape.Label:
      case GripShape.Bar:
        foreach (var grip in slider.Layout.Grips)
        {
          var shade = new Shade(slider.GripColour).Fade(grip.ResolveOpacity(context));
          var slab = new SlabF(grip.Bounds, slider.SlabThickness, (CornerRadii)slider.CornerRadius);
          context.Graphics.DrawShape(slab, shade);
        }
        break;

      default:
        throw new ArgumentOutOfRangeException();
    }
  }

  /// <summary>
  /// Knobs show no text. With an icon set, the icon is drawn one pixel inside the text area instead
  /// of a number.
  /// </summary>
  public static void RenderStandardText(Context context, Slider slider)
  {
    if (slider.GripDisplay == GripShape.Knob) return;

    foreach (var grip in slider.Layout.Grips)
    {
      var textBounds = grip.Text;
      var icon = slider.Icon;
      if (icon != null)
      {
        var colour = slider.GripColour;
        textBounds = textBounds.AdjustSides(-1f);
        icon.Draw(new IconContext(context, textBounds, colour));
        continue;
      }

      var opacity = grip.ResolveOpacity(context);
      var textColour = slider.GripColour.Contrast(0.8f).WithA(opacity);
      var value = grip.Value;
      var text = slider.FormatValue(value);
      // A preset with a non-blank name at exactly this value shows its name instead of the
      // formatted number.
      foreach (var preset in slider._presets)
        if (value.Equals(preset.Key) && !string.IsNullOrWhiteSpace(preset.Value))
        {
          text = preset.Value;
          break;
        }

      context.Graphics.DrawCenteredText(textBounds.Center, slider.Font, textColour, text);
    }
  }

  /// <summary>
  /// Shows the value of the first Active grip in a balloon above it, faded by the Popup animation;
  /// below 0.001 nothing is drawn.
  /// </summary>
  public static void RenderStandardPopup(Context context, Slider slider)
  {
    var fade = context.Animate<float>(slider._response.Popup);
    if (fade < 0.001) return;

    GripLayout? active = null;
    foreach (var grip in slider.Layout.Grips)
      if (grip.State == GripState.Active)
      {
        active = grip;
        break;
      }
    if (active == null) return;

    var anchor = active.Text.MiddleTop + new SizeF(0f, 2f);
    var text = slider.FormatValue(active.Value);
    var shade = new Shade(Colors.LightGrey);
    context.Graphics.DrawBalloonLabel(anchor, text, slider.Font, shade, slider.MeasuredTextSize, fade);
  }

  private readonly SliderResponsive _response;
  /// <summary>
  /// Translates input into value changes. Mode goes from None to Ready on a primary press, to Drag
  /// on the first drag, wheel or key event, and back to None on release or Escape.
  /// </summary>
  private sealed class SliderResponsive : Responses
  {
    public SliderResponsive(Slider slider) : base(CoordinateSystem.Content) 
      => Slider = slider;
    private readonly Slider Slider;

    /// <summary>
    /// Hover handling only matters with several grips: the grip under the pointer is picked through
    /// Layout.GripAt, and leaving the slider reverts the grips to their default ambiguous state.
    /// </summary>
    public override void MouseOver(ResponseMouseArgs e)
    {
      if (Slider.Layout.Grips.Count > 1)
      {
        Slider.Layout.GripAt(e.ContentLocation, true);
        Slider.SliderDisplayChanged?.Invoke(this, new SliderEventArgs(Slider));
      }
    }
    public override void MouseLeave()
    {
      if (Slider.Layout.Grips.Count > 1)
      {
        Slider.Layout.RevertToDefaultAmbiguity();
        Slider.SliderDisplayChanged?.Invoke(this, new SliderEventArgs(Slider));
      }
    }

    public Animated<float> Popup = Animators.Finished(0f, Duration.Fast, Motion.EaseInOut);

    public enum DragMode
    {
      None,
      Ready,
      Drag,
    }
    public DragMode Mode;
    /// <summary>
    /// Value of the grip when the press began, restored by Escape.
    /// </summary>
    private decimal DragNumber;
    /// <summary>
    /// Vector from the pointer to the grip centre, so dragging keeps the grip at the same offset
    /// instead of jumping its centre to the pointer.
    /// </summary>
    private SizeF DragOffset;

    public override Response MouseDown(ResponseMouseArgs e)
    {
      if (Slider.Values.State == PluralityState.Empty) return Response.Ignored;
      if (e.Buttons == MouseButtons.Primary)
      {
        var grip = Slider.Layout.GripAt(e.ContentLocation, true);
        if (grip == null) return Response.Ignored;
        // Pressing one grip of several collapses all values into that grip's value.
        if (Slider.Values.State == PluralityState.Plural)
          Slider.Values.Assign(grip.Value);
        Mode = DragMode.Ready;
        DragOffset = e.ContentLocation.SizeTo(grip.Locus);
        DragNumber = grip.Value;

        // Knob and icon grips draw no number, so the popup gets 1 for them and 0 otherwise.
        if (Slider.GripDisplay == GripShape.Knob || Slider.Icon != null)
          Popup += 1f;
        else
          Popup += 0f;
        
        return Response.Capture;
      }
      return Response.Ignored;
    }
    public override Response MouseDrag(ResponseMouseArgs e)
    {
      if (e.Buttons != MouseButtons.Primary) return Response.Ignored;
      if (Mode == DragMode.Ready) Mode = DragMode.Drag;

      
      if (Mode == DragMode.Drag)
      {
        var V0 = new Locus(
          Slider.Layout.Rail0.X,
          Slider.Layout.Rail0.Y,
          0);
        var V1 = new Locus(
          Slider.Layout.Rail1.X,
          Slider.Layout.Rail1.Y,
          0);
        var V = new LinearSegment(V0, V1);
        // A rail with no horizontal span cannot be mapped to a value, so the event is consumed
        // without change.
        if (V.Span.X.Equals(0)) return Response.Handled;
        var L = new Locus(
          e.ContentLocation.X + DragOffset.Width,
          e.ContentLocation.Y + DragOffset.Height,
          0);
        // Projects the offset pointer onto the rail and clips the parameter: on a rail from x 10
        // to 110, pointer x 60 with no offset gives 0.5, i.e. value 0.5 in a range of 0 to 1.
        var param = (decimal)V.ClosestParameter(L).Clip(0d, 1d);

        var value = Slider.Limits.Lower + param * Slider.Limits.Range;
        // The snapped value is used if a preset is close enough; otherwise the value is left
        // unchanged.
        Slider.SnapToPreset(value, out value); // if possible
        Slider.Values.Assign(value);
        return Response.Handled;
      }
      return Response.Ignored;
    }
    /// <summary>
    /// Only releases capture if this responder had started a press.
    /// </summary>
    public override Response MouseUp(ResponseMouseArgs e)
    {
      if (e.Buttons == MouseButtons.Primary && Mode != DragMode.None)
      {
        Mode = DragMode.None;
        DragOffset = SizeF.Empty;
        DragNumber = 0;
        Popup += 0f;

        return Response.Release;
      }
      return Response.Ignored;
    }

    /// <summary>
    /// The wheel only steps the value while a press is in progress, one Increment or Decrement of
    /// the limits per event.
    /// </summary>
    public override Response MouseWheel(ResponseMouseArgs e)
    {
      if (Mode == DragMode.Ready) Mode = DragMode.Drag;
      

      if (Mode == DragMode.Drag)
      {
        var tilt = Slider.Limits;
        if (e.Delta.Height < 0)
          tilt = tilt.Decrement();
        else
          tilt = tilt.Increment();

        Slider.Values.Assign(tilt.Value);
        return Response.Handled;
      }

      return Response.Ignored;
    }
    /// <summary>
    /// Keys are first reduced to an action code: 1 step down, 2 step up, 3 lower limit, 4 upper
    /// limit, 5 nearest preset, 6 cancel, 0 anything else.
    /// </summary>
    public override Response KeyDown(KeyEventArgs e)
    {
      var state = 0;
      switch (e.Key)
      {
        case Keys.Minus:
        case Keys.Down:
        case Keys.Left:
          state = 1;
          break;

        case Keys.Up:
        case Keys.Right:
        case Keys.Equal:
          state = 2;
          break;

        case Keys.Home:
        case Keys.PageDown:
          state = 3;
          break;     
          
        case Keys.PageUp:
        case Keys.End:
          state = 4;
          break;

        case Keys.Decimal:
        case Keys.Period:
          state = 5;
          break;

        case Keys.Escape:
          state = 6;
          break;
      }

      try
      {
        if (Mode == DragMode.Ready) Mode = DragMode.Drag;


        // Keys act only during a press; otherwise the method still returns Handled without setting
        // e.Handled.
        if (Mode == DragMode.Drag)
        {
          e.Handled = true;
          UiNumber? next = null;
          switch (state)
          {
            case 0:
              return Response.Handled;
            case 1:
              // With restriction on, arrows move between presets; if none lies in that direction
              // next stays null and nothing changes.
              if(Slider.PresetRestrict)
              {
                if(Slider.PreviousPreset(Slider.Limits.Value, out var preset))
                  next = Slider.Limits.WithValue(preset);
              }
              else
                next = Slider.Limits.Decrement();
              break;
            case 2:
              if (Slider.PresetRestrict)
              {
                if (Slider.NextPreset(Slider.Limits.Value, out var preset))
                  next = Slider.Limits.WithValue(preset);
              }
              else
                next = Slider.Limits.Increment();
              break;
            case 3:
              next = Slider.Limits.WithNormalisedValue(0);
              break;
            case 4:
              next = Slider.Limits.WithNormalisedValue(1);
              break;
            case 5:
              // Without presets NearestPreset echoes the current value, so this is a no-op.
              Slider.NearestPreset(Slider.Limits.Value, out var nearest);
              next = Slider.Limits.WithValue(nearest);
              break;
            case 6: // cancel
              Slider.Values.Assign(DragNumber);
              Slider.PerformLayout(); // need to update through zero scale
              Mode = DragMode.None;
              Popup += 0f;
              return Response.Release;
            default:
              return Response.Handled;
          }

          if (next != null)
          {
            // The drag offset is shifted by the grip's on-screen movement so a following mouse
            // drag continues from the new position rather than jumping back under the pointer.
            var gripPosOld = Slider.Layout.Grips[0].Locus;
            var gripPosNew = Slider.Layout.Rail0 + (float)next.NormalisedValue * (Slider.Layout.Rail1 - Slider.Layout.Rail0);
            var gripChangeX = gripPosNew.X - gripPosOld.X;
            var gripChangeY = gripPosNew.Y - gripPosOld.Y;
            DragOffset.Width += gripChangeX;
            DragOffset.Height += gripChangeY;
            Slider.Values.Assign(next.Value);
            Slider.PerformLayout();
          }
        }
      }
      catch (IndexOutOfRangeException ex) {Console.WriteLine(ex.Message);}
      catch(Exception ex) {Console.WriteLine(ex.Message);}

      return Response.Handled;
    }
  }
}
