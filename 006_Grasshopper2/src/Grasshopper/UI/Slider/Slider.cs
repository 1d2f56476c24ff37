using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.App;
using Grasshopper.Geometry.SpatialTree;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
using static Grasshopper.Extensions.ColourExtensionMethods;
using static Grasshopper.Extensions.FloatingPointExtensionMethods;
using static Grasshopper.Extensions.GraphicsExtensionMethods;
using static Grasshopper.Extensions.PenExtensionMethods;
using static Grasshopper.Extensions.PointExtensionMethods;
using static Grasshopper.Extensions.RectangleExtensionMethods;

namespace Grasshopper.UI.Slider
{
  /// <summary>
  /// Represents a fully interactive numeric slider.
  /// </summary>
  public sealed class Slider : AbstractResponsive, IBundleAware
  {
    private Bundle<Slider> _bundle;
    private GripShape _gripDisplay;
    private SliderRailDisplay _railDisplay;
    private Font _font;
    private string _format;
    private Color _gripColour;
    private Color _backColour;
    private IIcon _icon;
    private string _iconKey;
    private bool _restrictToPresets;
    private RectangleF _bounds;
    private SizeF _cacheImpliedGripSize = SizeF.Empty;
    private SizeF _cacheMeasuredTextSize = SizeF.Empty;
    private SizeF _cacheSharedBundleSize = SizeF.Empty;

    /// <summary>
    /// A simple slider with default values, in the range [0.0, 1.0].
    /// </summary>
    public Slider()
      : this(new UiNumber(2, 0.5m, 0, 1))
    {
    }

    /// <summary>
    /// A linear slider with upper and lower limits.
    /// </summary>
    public Slider(UiNumber number)
      : this(number, null)
    {
    }

    /// <summary>
    /// A general-purpose slider with upper and lower limits, optional non-linearity, and custom display.
    /// </summary>
    public Slider(UiNumber number, NonLinearTicks nonLinearity)
    {
      ValidateNumber(number);
      ValidateNonLinearity(number, nonLinearity);
      Limits = number;
      NonLinearity = nonLinearity;
      // The plurality averages multiple values and passes every assigned value through Preprocess,
      // so clamping and preset restriction apply to all values, including the initial one assigned
      // below.
      Values = new Plurality<decimal>(null, Average, Preprocess);
      Values.Assign(number.Value);
      // The handler is attached after the initial assignment, so construction raises no
      // SliderValueChanged.
      Values.Changed += ValuesChangedHandler;
      _format = "{0}";
      GripDisplay = GripShape.Label;
      RailDisplay = SliderRailDisplay.Simple;
      // Reading the system colour can throw when no platform is initialised, so a fixed colour is
      // used instead.
      try
      {
        GripColour = SystemColors.ControlBackground;
      }
      catch
      {
        GripColour = OpenColor.Orange5;
      }

      Bounds = new RectangleF(0, 0, 100, 20);
      Layout = new SliderLayout();
      // The bundle is created last because its setter clears caches and raises
      // SliderDisplayChanged, which needs the other fields to be set first. A new slider starts in
      // a bundle containing only itself.
      Bundle = new Bundle<Slider>(this);
    }

    /// <summary>
    /// For a given collection of slider values, pick their average.
    /// </summary>
    private static decimal Average(decimal[] decimals)
    {
      // Each value is scaled by 1/n before summing rather than summing then dividing, which keeps
      // the running total near the magnitude of the inputs. For example, with three values of 0.9
      // the factor is 0.333…3, so the result can differ from 0.9 in the last decimal digit. This
      // is only invoked on non-empty collections, because an empty array would divide by zero
      // here.
      decimal factor = 1m / decimals.Length;
      decimal total = 0m;
      for (int i = 0; i < decimals.Length; i++)
        total += factor * decimals[i];
      return total;
    }

    /// <summary>
    /// Postprocessing of raw values.
    /// </summary>
    private decimal Preprocess(decimal value)
    {
      // Step 1 - apply linear limits.
      value = Limits.ProcessValue(value);
      // Step 2 - apply preset magnetism.
      if (PresetRestrict)
        NearestPreset(value, out value);
      // Done.
      return value;
    }

    /// <summary>
    /// Validate that a number is suitable to act as a slider's linear definition.
    /// </summary>
    private static void ValidateNumber(UiNumber number)
    {
      if (number == null)
        throw new ArgumentNullException("number");
      if (!number.HasLowerLimit)
        throw new ArgumentException("Slider numbers must have lower limits.");
      if (!number.HasUpperLimit)
        throw new ArgumentException("Slider numbers must have upper limits.");
    }

    /// <summary>
    /// Validate that a non-linear mapping is compatible with a slider's linear definition.
    /// </summary>
    private static void ValidateNonLinearity(UiNumber number, NonLinearTicks ticks)
    {
      if (ticks == null)
        return;
      if (!number.HasLowerLimit || !number.HasUpperLimit)
        throw new ArgumentException("Slider non-linearity may only be applied to sliders with lower and upper limits.");
      // The non-linear map must cover exactly the same tick indices as the linear limits,
      // otherwise Map would receive ticks outside its table.
      if (ticks.MaximumTick != number.Ticks)
        throw new ArgumentException("The maximum linear tick index in the slider non-linearity must be equal to the number of ticks in the limits.");
    }

    /// <summary>
    /// Notifies when the slider gets two-way updated values (as opposed to one-way display updates).
    /// </summary>
    public event EventHandler<SliderEventArgs> SliderValueChanged;

    /// <summary>
    /// Notifies when the display of the slider should be recalculated (layout, etc.)
    /// </summary>
    public event EventHandler<SliderEventArgs> SliderDisplayChanged;

    /// <summary>
    /// React when the 'value' of the slider changes, which is subtly different to the display changing.
    /// </summary>
    private void ValuesChangedHandler(object sender, PluralityEventArgs<decimal> e)
    {
      // Grip positions are stored in the layout, so every value change must invalidate it,
      // otherwise grips would render at stale positions.
      Layout.Clear(); // You can be confident that you should always clear the layout cache when you change values.
      switch (e.Plurality.State)
      {
        // With no values left, the limits are parked at the midpoint so that Limits.Value stays
        // defined for keyboard and preset lookups.
        case PluralityState.Empty:
          Limits = Limits.WithNormalisedValue(0.5m);
          break;
        case PluralityState.Singular:
          Limits = Limits.WithValue(e.Plurality[0]);
          // The icon state follows the single value immediately, with no animation, so that it
          // matches the grip during a drag.
          Icon?.MoveState((double) e.Plurality[0], IconKey, Duration.Abrupt);
          break;
        case PluralityState.Plural:
          // With several values, Limits carries their average, which is what keyboard stepping and
          // preset lookups then start from.
          Limits = Limits.WithValue(e.Plurality.Average);
          Icon?.MoveState((double) e.Plurality.Average, IconKey, Duration.Abrupt);
          break;
        default: throw new ArgumentOutOfRangeException();
      }
      // Finally notify any external parties of the change.
      SliderValueChanged?.Invoke(this, new SliderEventArgs(this));
    }

    /// <summary>
    /// The value, or values, represented by the slider.
    /// </summary>
    public Plurality<decimal> Values { get; }

    /// <summary>
    /// The numerical limits, precision, etc., of the slider, which guarantee that it has both a lower and upper limit.
    /// </summary>
    public UiNumber Limits { get; private set; }

    /// <summary>
    /// Define a set of numerical limits for this slider.
    /// </summary>
    public void SetLimits(UiNumber number)
    {
      ValidateNumber(number);
      // The existing non-linearity is re-checked because it cannot be replaced, so new limits with
      // a different tick count are rejected.
      ValidateNonLinearity(number, NonLinearity);
      Limits = number;
      // Reset any existing values to fall within the new limits.
      Values.Assign(number.Value);
      ClearCaches();
      SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
    }

    /// <summary>
    /// All of the other sliders that are bundled with this instance.
    /// </summary>
    public Bundle<Slider> Bundle
    {
      get { return _bundle; }
      internal set
      {
        if (value == null)
          throw new ArgumentNullException("value");
        // Assigning the same bundle again is a no-op, to avoid redundant cache clears and
        // notifications.
        if (ReferenceEquals(value, _bundle))
          return;
        _bundle = value;
        ClearCaches();
        SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
      }
    }

    /// <summary>
    /// All other sliders bundled with this one.
    /// </summary>
    public IEnumerable<Slider> BundledSliders
    {
      get
      {
        foreach (Slider other in Bundle.Objects)
          if (!ReferenceEquals(this, other))
            yield return other;
      }
    }

    /// <summary>
    /// The primary 'grip', which is the dragable slider-handle that the user actually interacts with.
    /// </summary>
    public GripShape GripDisplay
    {
      get { return _gripDisplay; }
      set
      {
        if (_gripDisplay != value)
        {
          _gripDisplay = value;
          ClearCaches();
          SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
        }
      }
    }

    /// <summary>
    /// User controlled setting to specify the way the slider rail is rendered.
    /// </summary>
    public SliderRailDisplay RailDisplay
    {
      get { return _railDisplay; }
      set
      {
        if (_railDisplay != value)
        {
          _railDisplay = value;
          ClearCaches();
          SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
        }
      }
    }

    /// <summary>
    /// The non-linearity definition for this slider.
    /// </summary>
    public NonLinearTicks NonLinearity { get; }

    /// <summary>
    /// The font used to draw the slider.
    /// </summary>
    public Font Font
    {
      get { return _font ?? SliderLayout.DefaultFont; }
      set
      {
        _font = value;
        ClearCaches();
        SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this)); // ensure that layout logic is flagged idle.
      }
    }

    /// <summary>
    /// Text format rule for the control value.
    /// </summary>
    public string Format
    {
      get { return _format; }
      set
      {
        if (value == null)
          value = string.Empty;
        // A null format is stored as empty, so _format is never null and Equals here cannot throw.
        if (_format.Equals(value))
          return;
        _format = value;
        ClearCaches();
        SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this)); // ensure that layout logic is flagged idle.
      }
    }

    /// <summary>
    /// The colour of the grip and text.
    /// </summary>
    public Color GripColour
    {
      get { return _gripColour; }
      set
      {
        if (_gripColour.Equals(value))
          return;
        _gripColour = value;
        SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
      }
    }

    /// <summary>
    /// The colour of the slider itself.
    /// </summary>
    public Color BackColour
    {
      get { return _backColour; }
      set
      {
        if (_backColour.Equals(value))
          return;
        _backColour = value;
        SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
      }
    }

    /// <summary>
    /// The icon used to draw the slider.
    /// </summary>
    public IIcon Icon
    {
      get { return _icon; }
      set
      {
        if (ReferenceEquals(value, _icon))
          return;
        _icon = value;
        ClearCaches();
        SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this)); // ensure that layout logic is flagged idle. 
      }
    }

    /// <summary>
    /// Any value supported by IconData.MoveState.  Must be set first.
    /// </summary>
    public string IconKey
    {
      get { return _iconKey; }
      set
      {
        // Both checks skip the notification when the key is unchanged, including the case where
        // both are null.
        if (ReferenceEquals(_iconKey, value))
          return;
        if (string.Equals(value, _iconKey, StringComparison.Ordinal))
          return;
        _iconKey = value;
        ClearCaches();
        SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
      }
    }

    /// <summary>
    /// Stores the preset values.
    /// </summary>
    private readonly SortedList<decimal, string> _presets = new SortedList<decimal, string>();

    /// <summary>
    /// All of the preset values.
    /// </summary>
    public IEnumerable<decimal> PresetValues
    {
      get
      {
        foreach (decimal decimalValue in _presets.Keys)
          yield return decimalValue;
      }
    }

    /// <summary>
    /// All of the preset names.
    /// </summary>
    public IEnumerable<string> PresetNames
    {
      get
      {
        foreach (string name in _presets.Values)
          yield return name;
      }
    }

    /// <summary>
    /// The number of preset markings on this slider.
    /// </summary>
    public int PresetCount
    {
      get { return _presets.Count; }
    }

    /// <summary>
    /// Get the preset closest in value to a query key.
    /// </summary>
    public bool NearestPreset(decimal locus, out decimal preset)
    {
      string name; // Unused.
      return NearestPreset(locus, out preset, out name);
    }

    /// <summary>
    /// Get the preset closest in value to a query key.
    /// </summary>
    public bool NearestPreset(decimal locus, out decimal preset, out string name)
    {
      // Default values.
      if (_presets.Count == 0)
      {
        preset = locus;
        name = null;
        return false;
      }
      // Start with fallbacks.
      preset = _presets.Keys[0];
      name = _presets.Values[0];
      if (_presets.Count == 1)
        return true; // We are done.
      decimal distance = Math.Abs(locus - preset);
      foreach (KeyValuePair<decimal, string> pair in _presets)
      {
        decimal test = Math.Abs(locus - pair.Key);
        if (test < distance)
        {
          distance = test;
          preset = pair.Key;
          name = pair.Value;
        }
      }
      return true;
    }

    /// <summary>
    /// Get the closest preset below the query locus.
    /// </summary>
    public bool PreviousPreset(decimal locus, out decimal preset)
    {
      string name; // Unused.
      return PreviousPreset(locus, out preset, out name);
    }

    /// <summary>
    /// Get the closest preset below the query locus.
    /// </summary>
    public bool PreviousPreset(decimal locus, out decimal preset, out string name)
    {
      // Default values.
      preset = locus;
      name = null;
      // Presets are kept sorted, so scanning from the top finds the greatest key strictly below
      // the locus. A preset equal to the locus is skipped.
      for (int i = _presets.Count - 1; i >= 0; i--)
        if (_presets.Keys[i] < locus)
        {
          preset = _presets.Keys[i];
          name = _presets.Values[i];
          return true;
        }
      return false;
    }

    /// <summary>
    /// Get the closest preset above the query locus.
    /// </summary>
    public bool NextPreset(decimal locus, out decimal preset)
    {
      string name; // Unused.
      return NextPreset(locus, out preset, out name);
    }

    /// <summary>
    /// Get the closest preset above the query locus.
    /// </summary>
    public bool NextPreset(decimal locus, out decimal preset, out string name)
    {
      // Default values.
      preset = locus;
      name = null;
      // Scanning from the bottom finds the smallest key strictly above the locus.
      for (int i = 0; i < _presets.Count; i++)
        if (_presets.Keys[i] > locus)
        {
          preset = _presets.Keys[i];
          name = _presets.Values[i];
          return true;
        }
      return false;
    }

    /// <summary>
    /// Snap the locus to the closest preset if it is close enough.
    /// </summary>
    public bool SnapToPreset(decimal locus, out decimal result)
    {
      result = locus;
      if (_presets.Count == 0)
        return false;
      decimal vPreset;
      if (NearestPreset(locus, out vPreset))
      {
        // When presets are restricted, the nearest preset always wins regardless of distance, so
        // the detent window is never consulted.
        if (PresetRestrict)
        {
          result = vPreset;
          return true;
        }
        // The snap window is four rail pixels expressed in value units at the current zoom. For
        // example, a range of 0..100 on a 200-pixel rail at zoom 1 gives 100/200*4 = 2, so values
        // within 2 of a preset snap to it. Rail0 and Rail1 and Zoom come from the last layout and
        // render, so this is only meaningful after PerformLayout and RenderCustom have run.
        decimal detentSize = (Limits.Upper - Limits.Lower) / (decimal) Layout.Rail0.Distance(Layout.Rail1) / (decimal) Layout.Zoom * 4.0m;
        if (Math.Abs(vPreset - locus) <= detentSize)
        {
          result = vPreset;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Test if there already exist a preset with the given name and any value.
    /// </summary>
    public bool IsPreset(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
        name = string.Empty;
      foreach (string testName in _presets.Values)
        if (testName.Equals(name, StringComparison.Ordinal))
          return true;
      return false;
    }

    /// <summary>
    /// Test if there already exist a preset at the given value, with any name.
    /// </summary>
    public bool IsPreset(decimal value)
    {
      foreach (decimal key in _presets.Keys)
        if (key.Equals(value))
          return true;
      return false;
    }

    /// <summary>
    /// Remove all presets with a given name.
    /// </summary>
    public bool RemovePreset(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
        name = string.Empty;
      int count = PresetCount;
      // The loop runs backwards so that RemoveAt does not shift indices that are still to be
      // visited.
      for (int i = _presets.Count - 1; i >= 0; i--)
        if (_presets.Values[i].Equals(name, StringComparison.Ordinal))
          _presets.RemoveAt(i);
      if (count > PresetCount)
      {
        // Something was deleted, so notify everybody that they should recompute whatever.
        ClearCaches();
        SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
        return true;
      }
      return false;
    }

    /// <summary>
    /// Remove all presets with a given value. Should only remove one.
    /// </summary>
    public bool RemovePreset(decimal value)
    {
      for (int i = 0; i < _presets.Count; i++)
        if (_presets.Keys[i].Equals(value))
        {
          _presets.RemoveAt(i);
          ClearCaches();
          SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
          return true;
        }
      return false;
    }

    /// <summary>
    /// Create a named preset, which is a discrete numerical value that the slider can jump to.
    /// </summary>
    /// <exception cref="ArgumentException">Preset with that value is already defined.</exception>
    public void AddPreset(decimal value)
    {
      AddPreset(value, string.Empty);
    }

    /// <summary>
    /// Create a named preset, which is a discrete numerical value that the slider can jump to.
    /// </summary>
    /// <exception cref="ArgumentException">Preset with that value is already defined.</exception>
    public void AddPreset(decimal value, string name)
    {
      if (string.IsNullOrWhiteSpace(name))
        name = string.Empty;
      // Trying to assign different names to the same value will lock us up. Disallow.
      if (_presets.ContainsKey(value))
        throw new ArgumentException("Preset with that value is already defined.");
      // Now it is safe to try adding this preset.
      _presets.Add(value, name);
      ClearCaches();
      SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
    }

    /// <summary>
    /// Whether the slider values are restricted to the presets.
    /// </summary>
    public bool PresetRestrict
    {
      get { return _restrictToPresets; }
      set
      {
        if (_restrictToPresets == value)
          return;
        _restrictToPresets = value;
        // The restriction takes effect for new assignments through Preprocess as well.
        PullAllValuesToPresets();
      }
    }

    /// <summary>
    /// If Restrict To Presets is true, snap the current values to their nearest presets (if any).
    /// </summary>
    private void PullAllValuesToPresets()
    {
      if (!_restrictToPresets)
        return;
      if (Values.State == PluralityState.Empty)
        return;
      decimal[] localValues = Values.AllValues.ToArray();
      for (int i = 0; i < localValues.Length; i++)
      {
        decimal pulled;
        if (SnapToPreset(localValues[i], out pulled))
          localValues[i] = pulled;
      }
      Values.Assign(localValues);
    }

    /// <summary>
    /// Ensure that any expensive caches get cleared.
    /// </summary>
    private void ClearCaches()
    {
      _cacheImpliedGripSize = SizeF.Empty;
      _cacheMeasuredTextSize = SizeF.Empty;
      _cacheSharedBundleSize = SizeF.Empty;
    }

    /// <summary>
    /// Stored cache of the size of this control when sized to fit its own text content.
    /// </summary>
    internal SizeF MeasuredTextSize
    {
      get
      {
        if (_cacheMeasuredTextSize.IsEmpty)
        {
          // Ten digit variants of the widest value plus every preset name are measured, so the
          // grip is sized for any value or name it can display.
          List<string> aliases = new List<string>(10 + _presets.Count);
          aliases.AddRange(CreateDigitStrings());
          aliases.AddRange(_presets.Values);
          _cacheMeasuredTextSize = Prose.LargestSize(aliases, Font);
          // Width is truncated and padded by 8 pixels of margin. For example, a measured 37.6 by
          // 14.2 becomes 45 by 14.
          _cacheMeasuredTextSize = new SizeF((int) _cacheMeasuredTextSize.Width + 8, (int) _cacheMeasuredTextSize.Height);
        }
        return _cacheMeasuredTextSize;
      }
    }

    /// <summary>
    /// Stored cache of the complete grip size required to render a slider of approximately this size.
    /// </summary>
    internal SizeF ImpliedGripSize
    {
      get
      {
        if (_cacheImpliedGripSize.IsEmpty)
          switch (GripDisplay)
          {
            case GripShape.Barless:
              _cacheImpliedGripSize = new SizeF(12, 12);
              break;
            default: // Bar or Label.
              if (Icon == null)
                _cacheImpliedGripSize = MeasuredTextSize;
              else
              {
                // An icon grip is square, sized to the smaller side of the bounds.
                float max = Math.Min(Bounds.Width, Bounds.Height);
                _cacheImpliedGripSize = new SizeF(max, max);
              }
              break;
          }
        return _cacheImpliedGripSize;
      }
    }

    /// <summary>
    /// The greatest size required to adequately cover all bundled slider sizes.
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
    /// Create a textual representation of a given value, according to this slider's formatting rules.
    /// </summary>
    private string FormatValue(decimal value)
    {
      // normal lies in [0, 1] and percentage in 0..100 for values within the limits. For example,
      // a value of 2.5 in 0..10 gives 0.25 and 25. The format receives the arguments {0} formatted
      // value, {1} percentage text, {2} raw value, {3} normal, {4} percentage, and {5} non-linear
      // text.
      decimal normal = (value - Limits.Lower) / (Limits.Upper - Limits.Lower);
      decimal percentage = decimal.Round(100 * normal);
      string vr = Limits.FormatValue(value);
      string pr = $"{percentage:0}%";
      string ir = vr;
      if (NonLinearity != null)
        ir = NonLinearity.Map(Limits.WithValue(value).Tick).ToString();
      return string.Format(Format, vr, pr, value, normal, percentage, ir);
    }

    /// <summary>
    /// Builds ten strings from the longer of the formatted lower and upper limits, with every digit
    /// replaced by 0 to 9 in turn. This is because digit widths differ per font; for example,
    /// "-12.5" yields "-00.0", "-11.1" and so on.
    /// </summary>
    private string[] CreateDigitStrings()
    {
      string low = FormatValue(Limits.Lower);
      string high = FormatValue(Limits.Upper);
      string measure = low.Length > high.Length ? low : high;
      string[] digitChars = new string[10];
      for (int d = 0; d < digitChars.Length; d++)
      {
        char[] copy = measure.ToCharArray();
        char test = d.ToString()[0];
        for (int c = 0; c < copy.Length; c++)
          if (char.IsDigit(copy[c]))
            copy[c] = test;
        digitChars[d] = new string(copy);
      }
      return digitChars;
    }

    /// <summary>
    /// The advanced layout and caching metadata for this slider.
    /// </summary>
    internal SliderLayout Layout { get; }

    public void PerformLayout()
    {
      // Forcibly generate any shared bundle elements.
      SizeF sharedSize = Bundle.Union(s => s.ImpliedGripSize);
      if (!sharedSize.Equals(_cacheSharedBundleSize))
        Layout.Clear();
      _cacheSharedBundleSize = sharedSize;
      // Generate new layout if needed.
      if (Layout.IsEmpty)
      {
        Layout.Clear();
        Layout.Bounds = Bounds;
        LayoutRail();
        // Preset ticks are placed along the rail endpoints, so the rail must be laid out first.
        LayoutPresets(); // Must come after rail.
        LayoutGrips();
      }
    }

    /// <summary>
    /// Generate rail locations.
    /// </summary>
    private void LayoutRail()
    {
      // The rail is inset by half a grip on each side so that grips at the limits stay inside the
      // bounds.
      float left = Layout.Bounds.Left + 0.5f * BundleGripSize.Width;
      float right = Layout.Bounds.Right - 0.5f * BundleGripSize.Width;
      // When the bounds are narrower than a grip, the rail collapses to a 0.02-pixel segment at
      // the centre, so that it is never zero-length or inverted.
      if (left > right)
      {
        left = 0.5f * left + 0.5f * right;
        right = left;
        left -= 0.01f;
        right += 0.01f;
      }
      float middle = Layout.Bounds.MiddleY;
      Layout.Rail0 = new PointF(left, middle);
      Layout.Rail1 = new PointF(right, middle);
    }

    /// <summary>
    /// Generate the layout for presets given a rail layout.
    /// </summary>
    private void LayoutPresets()
    {
      decimal lower = Limits.Lower;
      decimal upper = Limits.Upper;
      PointF p0 = Layout.Rail0;
      PointF p1 = Layout.Rail1;
      SizeF delta = p0.SizeTo(p1);
      foreach (decimal key in _presets.Keys)
      {
        // Presets at or beyond the limits get no tick, since they would coincide with the rail
        // ends.
        if (key <= lower)
          continue;
        if (key >= upper)
          continue;
        float norm = (float) (key - lower) / (float) (upper - lower);
        Layout.Presets.Add(p0 + norm * delta);
      }
    }

    /// <summary>
    /// Generate the grip locations.
    /// </summary>
    private void LayoutGrips()
    {
      RectangleF bounds = Layout.Bounds;
      SizeF gripSize = BundleGripSize;
      switch (GripDisplay)
      {
        case GripShape.Barless:
          gripSize = ImpliedGripSize;
          break;
        case GripShape.Bar:
        case GripShape.Label:
          gripSize.Height = bounds.Height;
          break;
      }
      // This division relies on upper being strictly greater than lower; equal limits would give
      // an infinite scale.
      float invRange = 1f / (float) (Limits.Upper - Limits.Lower);
      // Only a single value is drawn as hot. With several values, all grips are ghosts until one
      // is grabbed.
      GripState state = Values.State == PluralityState.Singular ? GripState.Hot : GripState.Ghost;
      foreach (decimal value in Values.Values)
      {
        float delta = (float) (value - Limits.Lower) * invRange;
        delta = delta.Clip(0, 1);
        PointF locus = Layout.Rail0 + delta * (Layout.Rail1 - Layout.Rail0);
        RectangleF bounds1 = RectangleF.FromCenter(locus, gripSize);
        // Grips always span the full height of the bounds, and the text area excludes the bottom
        // slab.
        bounds1 = RectangleF.FromSides(bounds1.Left, bounds.Top, bounds1.Right, bounds.Bottom);
        RectangleF text = bounds1.AdjustSides(0, 0, 0, -SlabThickness);
        if (GripDisplay == GripShape.Bar) // Stretch control to fill container width.
          bounds1 = RectangleF.FromSides(bounds.Left, bounds1.Top, bounds1.Right, bounds1.Bottom);
        Layout.Grips.Add(new GripLayout(locus, bounds1, text, value, state));
      }
    }

    /// <summary>
    /// Boundary rectangle for this control.
    /// </summary>
    public RectangleF Bounds
    {
      get { return _bounds; }
      set
      {
        if (_bounds.Equals(value))
          return;
        _bounds = value;
        ClearCaches();
        SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
      }
    }

    /// <summary>
    /// The radius for the slider's round corners.
    /// </summary>
    public float CornerRadius => GripDisplay == GripShape.Barless ? 6 : 2;

    /// <summary>
    /// The thickness of the shadow around the slider's focal element.
    /// </summary>
    public float SlabThickness => GripDisplay == GripShape.Barless ? 1 : 2;

    /// <summary>
    /// The controller modes we can be in.
    /// </summary>
    private enum DragMode
    {
      None,
      Potential,
      Actual
    }

    /// <summary>
    /// How we are reacting to events so far.
    /// </summary>
    private DragMode _dragMode = DragMode.None;

    /// <summary>
    /// The cached offset from where we started dragging to where we grabbed the control.
    /// </summary>
    private SizeF _dragOffset;

    private decimal _dragNumber;

    private Animated<float> _dragPopup = Animators.Finished<float>(0, Duration.Fast, Motion.EaseInOut);

    public override Response RespondToMouseDown(MouseEventArgs e)
    {
      // Sliders that don't have definite limits can't do anything at all.
      if (Values.State == PluralityState.Empty)
        return base.RespondToMouseDown(e);
      // Special left-button handling.
      if (e.Buttons == MouseButtons.Primary)
      {
        // Did we hit the draggable control?
        GripLayout layout = Layout.GripAt(e.Location, true);
        if (layout == null)
          return base.RespondToMouseDown(e);
        // Yes we did!
        if (Values.State == PluralityState.Plural)
          Values.Assign(layout.Value);
        _dragMode = DragMode.Potential;
        // The grab offset keeps the grip from jumping so that its centre sits under the cursor.
        _dragOffset = e.Location.SizeTo(layout.Locus);
        // The value at grab time is kept so that Escape can restore it.
        _dragNumber = layout.Value;
        // The popup is animated only for barless or icon grips, because those have no text inside
        // the grip.
        _dragPopup += GripDisplay == GripShape.Barless || Icon != null ? 1 : 0;
        // Let other consumers of this mouse event know that its been handled.
        return Response.Capture;
      }
      // Everything else gets ignored silently
      return base.RespondToMouseDown(e);
    }

    public override Response RespondToMouseMove(MouseEventArgs e)
    {
      switch (e.Buttons)
      {
        case MouseButtons.None:
          // Hovering re-evaluates the grip under the cursor when there are several, which
          // presumably changes the highlight, so a redraw is requested.
          if (Layout.Grips.Count > 1)
          {
            Layout.GripAt(e.Location, true);
            SliderDisplayChanged?.Invoke(this, new SliderEventArgs(this));
          }
          break;
        case MouseButtons.Primary:
          // The first move with the button down turns a potential drag into an actual one.
          if (_dragMode == DragMode.Potential)
            _dragMode = DragMode.Actual;
          if (_dragMode == DragMode.Actual)
          {
            Locus vp0 = new Locus(Layout.Rail0.X, Layout.Rail0.Y, 0.0);
            Locus vp1 = new Locus(Layout.Rail1.X, Layout.Rail1.Y, 0.0);
            LinearSegment segment = new LinearSegment(vp0, vp1);
            // Avoid a division-by-zero on a degenerate rail.
            if (segment.Span.X.Equals(0.0))
              return Response.Handled;
            // Mouse coordinates.
            Locus vz = new Locus(e.Location.X + _dragOffset.Width, e.Location.Y + _dragOffset.Height, 0.0);
            // Transform closest parameter of query onto [0, 1].
            decimal normal = (decimal) segment.ClosestParameter(vz).Clip(0, 1);
            decimal ac = Limits.Lower + normal * Limits.Range;
            // The snapped value replaces ac only when a preset is close enough; otherwise ac is
            // left unchanged.
            SnapToPreset(ac, out ac);
            Values.Assign(ac);
            return Response.Handled;
          }
          break;
      }
      return base.RespondToMouseMove(e);
    }

    public override Response RespondToMouseUp(MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
        if (_dragMode != DragMode.None)
        {
          _dragMode = DragMode.None;
          _dragOffset = SizeF.Empty;
          _dragNumber = 0.0m;
          // Adding 0 animates the popup back to hidden.
          _dragPopup += 0;
          return Response.Release;
        }
      return base.RespondToMouseUp(e);
    }

    public override Response RespondToMouseWheel(MouseEventArgs e)
    {
      // For scrolling purposes, we treat potential as actual - can't drag anything, anyway.
      if (_dragMode == DragMode.Potential)
        _dragMode = DragMode.Actual;
      if (_dragMode == DragMode.Actual)
      {
        UiNumber number = Limits;
        // Scrolling down decrements the value and scrolling up increments it, one step per wheel
        // event regardless of the delta's size.
        if (e.Delta.Height < 0)
          number = number.Decrement();
        else
          number = number.Increment();
        Values.Assign(number.Value);
        return Response.Handled;
      }
      return base.RespondToMouseWheel(e);
    }

    public override Response RespondToKeyDown(KeyEventArgs e)
    {
      // Codes used below: 0 means ignore, 1 decrement, 2 increment, 3 lower limit, 4 upper limit,
      // 5 nearest preset, and 6 cancel.
      int action = 0;
      switch (e.Key)
      {
        case Keys.Minus:
        case Keys.Down:
        case Keys.Left:
          action = 1;
          break;
        case Keys.Up:
        case Keys.Right:
        case Keys.Equal:
          action = 2;
          break;
        case Keys.Home:
        case Keys.PageDown:
          action = 3;
          break;
        case Keys.PageUp:
        case Keys.End:
          action = 4;
          break;
        case Keys.Decimal:
        case Keys.Period:
          action = 5;
          break;
        case Keys.Escape:
          action = 6;
          break;
      }
      // Keys only act while a grip is grabbed; a key press promotes a pending grab to a drag.
      if (_dragMode == DragMode.Potential)
        _dragMode = DragMode.Actual;
      if (_dragMode == DragMode.Actual)
      {
        UiNumber number = null;
        switch (action)
        {
          case 0:
            return Response.Ignored;
          case 1:
            if (PresetRestrict)
            {
              decimal pI;
              // In restricted mode the arrows step between presets. At the first or last preset,
              // number stays null and nothing changes.
              if (PreviousPreset(Limits.Value, out pI))
                number = Limits.WithValue(pI);
            }
            else
            {
              number = Limits.Decrement();
            }
            break;
          case 2:
            if (PresetRestrict)
            {
              decimal pJ;
              if (NextPreset(Limits.Value, out pJ))
                number = Limits.WithValue(pJ);
            }
            else
            {
              number = Limits.Increment();
            }
            break;
          case 3:
            number = Limits.WithNormalisedValue(0.0m);
            break;
          case 4:
            number = Limits.WithNormalisedValue(1.0m);
            break;
          case 5:
            decimal value;
            NearestPreset(Limits.Value, out value);
            number = Limits.WithValue(value);
            break;
          case 6:
            // Escape restores the value from when the grip was grabbed and ends the drag.
            Values.Assign(_dragNumber);
            PerformLayout();
            _dragMode = DragMode.None;
            _dragPopup += 0;
            return Response.Release;
          default:
            throw new IndexOutOfRangeException("Unrecognised key-down slider case: " + action);
        }
        if (number != null)
        {
          // Implement the grab-point easing for keyboard events.
          PointF k = Layout.Grips[0].Locus;
          PointF n = Layout.Rail0 + (float) number.NormalisedValue * (Layout.Rail1 - Layout.Rail0);
          float dX = n.X - k.X;
          float dY = n.Y - k.Y;
          _dragOffset.Width += dX;
          _dragOffset.Height += dY;
          Values.Assign(number.Value);
          PerformLayout();
          e.Handled = true;
        }
        return Response.Handled;
      }
      return Response.Handled;
    }

    /// <summary>
    /// Draw method that conforms to the UI.IDrawable interface.
    /// </summary>
    public void Draw(Context context)
    {
      RenderCustom(context);
    }

    /// <summary>
    /// A custom rendering method that allows consumers to specify any render order and content
    /// they like.  The default Draw() method falls back to this method with all standard rendering
    /// functions passed in.
    /// </summary>
    /// <param name="drawBack">Draw the backing rectangle (typically not used).</param>
    /// <param name="drawRail">Draw the rail itself - the numeric extent of this slider.</param>
    /// <param name="drawGrip">Draw the thing that users drag around to interact with the numeric extent of a slider - some kind of bar or ball, for example.</param>
    /// <param name="drawText">Draw the slider's body text.</param>
    /// <param name="drawPopup">Draw the popup balloon panel above the control, which usually displays a reiteration of the body text if it does not fit within the size of the control.</param>
    public void RenderCustom(
      Context context,
      Action<Context, Slider> drawBack = null,
      Action<Context, Slider> drawRail = null,
      Action<Context, Slider> drawGrip = null,
      Action<Context, Slider> drawText = null,
      Action<Context, Slider> drawPopup = null)
    {
      // Ensure that this control's layout is up-to-date.
      PerformLayout();
      // SnapToPreset reads this zoom, so a detent always uses the zoom of the most recent render.
      Layout.Zoom = context.Zoom;
      // Render using the standard code if no alternatives were specified.
      if (drawBack == null)
        drawBack = RenderStandardBack;
      if (drawRail == null)
        drawRail = RenderStandardRail;
      if (drawGrip == null)
        drawGrip = RenderStandardGrip;
      if (drawText == null)
        drawText = RenderStandardText;
      if (drawPopup == null)
        drawPopup = RenderStandardPopup;
      // Call all requested rendering methods.
      drawBack(context, this);
      drawRail(context, this);
      drawGrip(context, this);
      drawText(context, this);
      drawPopup(context, this);
    }

    public static void RenderStandardBack(Context context, Slider slider)
    {
      // A fully transparent back colour skips drawing altogether.
      if (slider.BackColour.A <= 0)
        return;
      GraphicsPath path = slider.Bounds.ToRoundedRectangle(3f);
      context.Graphics.FillPath(slider.BackColour, path);
      path.Dispose();
    }

    public static void RenderStandardRail(Context context, Slider slider)
    {
      if (slider.RailDisplay == SliderRailDisplay.None)
        return;
      PointF start = slider.Layout.Rail0.ToPoint();
      PointF stop = slider.Layout.Rail1.ToPoint();
      switch (slider.RailDisplay)
      {
        case SliderRailDisplay.Simple:
        case SliderRailDisplay.Dashed:
          {
            // Draw detached rail
            Color detailColour = new Color(0f, 0f, 0f, 0.5f);
            Pen line = new Pen(detailColour);
            line.LineCap = PenLineCap.Round;
            {
              if (slider.RailDisplay == SliderRailDisplay.Dashed)
                line.SetDash(2, 2);
              context.Graphics.DrawLine(line, start, stop);
            }
            line.Dispose();
            context.Graphics.FillCircle(detailColour, new CircleF(start, 2));
            context.Graphics.FillCircle(detailColour, new CircleF(stop, 2));
            // Ticks at either rail end are skipped, because the end dots already mark those
            // positions.
            foreach (PointF tick in slider.Layout.Presets)
              if (!tick.X.Equals(start.X))
                if (!tick.X.Equals(stop.X))
                  context.Graphics.DrawLine(detailColour, tick.X, tick.Y - 2, tick.X, tick.Y + 2);
          }
          break;
        case SliderRailDisplay.Etched:
          {
            // Draw engraved rail.
            Color shade = new Color(0f, 0f, 0f, 0.3f);
            Color tint = new Color(1f, 1f, 1f, 0.4f);
            context.Graphics.DrawLine(shade, start, stop);
            // A lighter line one pixel below the dark one gives the engraved look.
            context.Graphics.DrawLine(tint, start + new SizeF(0, 1), stop + new SizeF(0, 1));
          }
          break;
      }
    }

    /// <summary>
    /// Draw the standard grips of a slider.
    /// </summary>
    public static void RenderStandardGrip(Context context, Slider slider)
    {
      switch (slider.GripDisplay)
      {
        case GripShape.Barless:
          for (int i = 0; i < slider.Layout.Grips.Count; i++)
          {
            GripLayout grip = slider.Layout.Grips[i];
            float fade = grip.ResolveOpacity(context);
            Shade shade = new Shade(slider.GripColour).Fade(fade);
            DiscF dot = new DiscF(new CircleF(grip.Locus, 6), slider.SlabThickness);
            context.Graphics.DrawShape(dot, shade);
          }
          break;
        case GripShape.Bar:
        case GripShape.Label:
          for (int i = 0; i < slider.Layout.Grips.Count; i++)
          {
            GripLayout grip = slider.Layout.Grips[i];
            float fade = grip.ResolveOpacity(context);
            Shade shade = new Shade(slider.GripColour).Fade(fade);
            SlabF slab = new SlabF(grip.Bounds, slider.SlabThickness, slider.CornerRadius);
            context.Graphics.DrawShape(slab, shade);
          }
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Draw the standard text or icon of the slider grips.
    /// </summary>
    public static void RenderStandardText(Context context, Slider slider)
    {
      if (slider.GripDisplay == GripShape.Barless)
        return;
      for (int i = 0; i < slider.Layout.Grips.Count; i++)
      {
        GripLayout grip = slider.Layout.Grips[i];
        RectangleF text = grip.Text;
        IIcon icon = slider.Icon;
        // If the icon is defined, use that as the base for text.
        if (icon != null)
        {
          Color contrast = slider.GripColour;
          text = text.AdjustSides(-1f);
          IconContext ic = new IconContext(context, text, contrast);
          icon.Draw(ic);
        }
        else
        {
          // Otherwise draw the value.
          float fade = grip.ResolveOpacity(context);
          Color forecolour = slider.GripColour.Contrast().WithA(fade);
          decimal value = grip.Value;
          string valueRep = slider.FormatValue(value);
          // An exact match with a named preset shows the name instead of the number; blank names
          // fall back to the number.
          foreach (KeyValuePair<decimal, string> preset in slider._presets)
            if (value.Equals(preset.Key))
              if (!string.IsNullOrWhiteSpace(preset.Value))
              {
                valueRep = preset.Value;
                break;
              }
          context.Graphics.DrawCenteredText(text.Center, slider.Font, forecolour, valueRep);
        }
      }
    }

    /// <summary>
    /// Draw the standard popup balloon above the hot grip while dragging.
    /// </summary>
    public static void RenderStandardPopup(Context context, Slider slider)
    {
      float popUp = context.Animate(slider._dragPopup);
      // Below roughly 0.001, the popup is treated as hidden.
      if (popUp < 0.001)
        return;
      // Only the first hot grip gets a popup.
      for (int i = 0; i < slider.Layout.Grips.Count; i++)
        if (slider.Layout.Grips[i].State == GripState.Hot)
        {
          GripLayout grip = slider.Layout.Grips[i];
          PointF location = grip.Text.MiddleTop + new SizeF(0, 2);
          string text = slider.FormatValue(grip.Value);
          Shade shade = new Shade(Colors.LightGrey);
          context.Graphics.DrawBalloonLabel(location, text, slider.Font, shade, slider.MeasuredTextSize, popUp);
          return;
        }
    }
  }
}
