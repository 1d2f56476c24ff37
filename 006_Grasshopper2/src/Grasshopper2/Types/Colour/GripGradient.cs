/*
 * Builds a colour gradient from grips, where each grip is a parameter with an In and an Out
 * colour, and evaluates it through four per-channel interpolation functions: three colour
 * components in the chosen space, plus alpha. The public constructors stable-sort the grips and
 * derive a mapping from the lowest and highest grip parameter. GripsToSamples then expands each
 * grip into one sample, or two when it is discontinuous, and these samples feed a GradientFunction
 * for each channel according to the Progression. Sampling evaluates the four functions, and
 * outside the grip range it clamps to the end grips unless the Progression is Gaussian. Each
 * mutator returns either this or a new instance, and only Remap reuses the existing functions.
 * Storage writes the space, the progression and the grips, and loading rebuilds the functions from
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using MathNet.Numerics.Interpolation;

namespace Grasshopper2.Types.Colour
{
  /// <summary>
  /// A gradient object that represents an interpolation between a number of grips, or colour-Markers,
  /// with a parameter mapping attached so that it represents a specific portion of the real number line.
  /// <para>Always treat as immutable, though it's not at an API level.</para>
  /// </summary>
  [IoId("00000000-078F-4D74-9913-1149129256C2")]
  public sealed class GripGradient : Gradient, IEquatable<GripGradient>
  {
    /// <summary>
    /// Grips ordered by ascending Parameter when built by the public constructors, InsertGrip or
    /// ReplaceGrip; IntrinsicDomain, clamping and drawing read the first and last entries as the
    /// ends.
    /// </summary>
    private readonly GradientGrip[] _grips;
    /// <summary>
    /// Exactly four functions once construction finishes: indices 0 to 2 are the colour components
    /// in Space and index 3 is alpha. Remap passes this array on to the new instance.
    /// </summary>
    private readonly GradientFunction[] _functions;

    #region Factories

    /// <summary>
    /// Parameters and colours are paired by position, so the n-th parameter gets the n-th colour.
    /// </summary>
    public GripGradient(Progression progression, Space3 space, IEnumerable<double> parameters, IEnumerable<Color> colours)
      : this(progression, space, SamplesToGrips(parameters, colours))
    {
    }
    /// <summary>
    /// Both sequences are copied into lists first so their counts can be compared. It throws on
    /// null input or a length mismatch, and empty input yields an empty grip array.
    /// </summary>
    private static GradientGrip[] SamplesToGrips(IEnumerable<double> gp, IEnumerable<Color> gc)
    {
      if (gp == null) throw new ArgumentNullException("gp");
      if (gc == null) throw new ArgumentNullException("gc");
      var gpal = new List<double>(gp);
      var gcol = new List<Color>(gc);
      if (gpal.Count != gcol.Count)
        throw new ArgumentException("gp and gc must have the same length");
      var grips = new GradientGrip[gpal.Count];
      for (int i = 0; i < gpal.Count; i++)
        grips[i] = new GradientGrip(gpal[i], gcol[i]);
      return grips;
    }

    /// <summary>
    /// The mapping is computed from the unsorted input, which is fine because min and max do not
    /// depend on order. Functions are passed as null so the private constructor builds them.
    /// </summary>
    public GripGradient(Progression progression, Space3 space, params GradientGrip[] grips)
      : this(progression, space,
        StableSortGrips(grips), DefaultMapping(grips), null)
    {
    }

    /// <summary>
    /// On each pass it swaps the first adjacent pair that is out of order and restarts. Only
    /// strictly greater parameters swap, so grips with equal parameters keep their relative order.
    /// Example: [0.5, 0.2a, 0.2b] becomes [0.2a, 0.5, 0.2b], then [0.2a, 0.2b, 0.5]. Cost grows
    /// with the number of inversions times the length.
    /// </summary>
    private static GradientGrip[] StableSortGrips(GradientGrip[] grips)
    {
      grips = grips.Duplicate();
      bool unsorted;
      do
      {
        unsorted = false;
        for (int i = 0; i < grips.Length - 1; i++)
          if (grips[i].Parameter > grips[i + 1].Parameter)
          {
            grips.Swap(i, i + 1);
            unsorted = true;
            break;
          }
      }
      while (unsorted);
      return grips;
    }
    /// <summary>
    /// Spans the smallest to the largest grip parameter. Example: parameters 0.3, 0.1, 0.8 give a
    /// mapping built from (0.1, 0.8). An empty array leaves (+infinity, -infinity).
    /// </summary>
    private static GradientMapping DefaultMapping(GradientGrip[] grips)
    {
      var p0 = double.PositiveInfinity;
      var p1 = double.NegativeInfinity;
      for (int i = 0; i < grips.Length; i++)
      {
        p0 = Math.Min(p0, grips[i].Parameter);
        p1 = Math.Max(p1, grips[i].Parameter);
      }
      return new GradientMapping(p0, p1);
    }
    /// <summary>
    /// All other constructors and mutators end here. Grips are stored as given, with no sort or
    /// copy, so callers pass arrays that are already ordered.
    /// </summary>
    private GripGradient(Progression progression, Space3 space, GradientGrip[] grips, GradientMapping mapping, GradientFunction[] functions)
      : base(mapping)
    {
      Space = space;
      Progression = progression;
      _grips = grips;
      _functions = functions;
      // Supplied functions are kept only when non-empty, which is the Remap case where grips,
      // space and progression are unchanged. Otherwise all four channels are rebuilt from the same
      // sample positions.
      if (_functions.IsNullOrEmpty())
      {
        GripsToSamples(space, _grips, out var x, out var c0, out var c1, out var c2, out var cA);
        _functions = new GradientFunction[4];
        if (_functions[0] == null)
          _functions[0] = new GradientFunction(progression, x, c0);
        if (_functions[1] == null)
          _functions[1] = new GradientFunction(progression, x, c1);
        if (_functions[2] == null)
          _functions[2] = new GradientFunction(progression, x, c2);
        if (_functions[3] == null)
          _functions[3] = new GradientFunction(progression, x, cA);
      }
    }

    #endregion


    /// <summary>
    /// Turns grips into parallel sample arrays. A continuous grip gives one sample with its In
    /// colour. A discontinuous grip gives two samples at the same parameter, In first and then Out.
    /// Example: grips at 0, at 0.5 (discontinuous) and at 1 give x = [0, 0.5, 0.5, 1]. k is the
    /// write index, and it runs ahead of i once extra samples are inserted.
    /// </summary>
    private static void GripsToSamples(Space3 space, GradientGrip[] grips, out double[] x, out double[] c0, out double[] c1, out double[] c2, out double[] cA)
    {
      x = new double[grips.Length];
      c0 = new double[grips.Length];
      c1 = new double[grips.Length];
      c2 = new double[grips.Length];
      cA = new double[grips.Length];
      int k = 0;

      var lastHue = double.NaN;
      // For hue spaces it shifts each hue by 360 so it lies within 180 of the previous one, making
      // interpolation go the short way round. Example: previous 350, next 10, d = -340, so the hue
      // becomes 370. lastHue stores the shifted value, so shifts accumulate along the gradient.
      double WrapHue(double hue)
      {
        if (!double.IsNaN(lastHue))
          if (space == Space3.Hsl || space == Space3.Hsp || space == Space3.Hsv)
          {
            var d = hue - lastHue;
            if (d > 180) hue -= 360;
            else if (d < -180) hue += 360;
          }
        lastHue = hue;
        return hue;
      }

      for (int i = 0; i < grips.Length; i++)
      {
        // Converts the In colour into the gradient's space so each channel index means the same
        // component for every sample.
        var col = grips[i].In.WithSpace((Space)space);
        x[k] = grips[i].Parameter;
        c0[k] = WrapHue(col[0]);
        c1[k] = col[1];
        c2[k] = col[2];
        cA[k] = col.Alpha;
        if (!grips[i].IsContinuous)
        {
          k++;
          col = grips[i].Out.WithSpace((Space)space);
          // Insert grows each array by one at k. The array was sized for one sample per grip, so
          // after each insert one unfilled slot still remains for every grip not yet processed,
          // and the final length is the grip count plus the number of discontinuous grips.
          x = x.Insert(k, grips[i].Parameter);
          c0 = c0.Insert(k, col[0]);
          c1 = c1.Insert(k, col[1]);
          c2 = c2.Insert(k, col[2]);
          cA = cA.Insert(k, (double)col.Alpha);
        }
        k++;
      }
    }

    /// <summary>Number of grips in this gradient.</summary>
    public int GripCount => _grips.Length;

    /// <summary>Get a specific grip by index (0-based).</summary>
    /// <param name="index">Grip index, must be zero or larger and smaller than <see cref="GripCount"/>.</param>
    public GradientGrip this[int index] => _grips[index];

    /// <summary>Get a specific grip by Id.</summary>
    public GradientGrip this[Guid id]
    {
      // Linear scan that returns the first grip with a matching Id, or null when none matches.
      get
      {
        foreach (var grip in _grips)
          if (grip.Id == id)
            return grip;
        return null;
      }
    }

    /// <summary>Return a copy of the internal grip array.</summary>
    public GradientGrip[] ToGripArray()
    {
      return _grips.Duplicate();
    }

    /// <summary>Gets the colour space used for gradient.</summary>
    public Space3 Space { get; }

    /// <summary>Gets the fade function used for blending between grips.</summary>
    public Progression Progression { get; }

    /// <summary>Gets the intrinsic domain of the gradient.</summary>
    public override (double lower, double upper) IntrinsicDomain => (_grips[0].Parameter, _grips.Last().Parameter);

    /// <summary>
    /// Returns the preset name when the gradient fuzzily matches a standard preset. Otherwise it
    /// joins these items with ", ": the space name (omitted for Rgb), the progression (omitted for
    /// Linear), then one "parameter:colour" item per grip.
    /// </summary>
    public override string ToString()
    {
      // Check if this is actually a preset gradient.
      if (StandardGradients.IsPresetFuzzy(this, out var presetName, out _, out _))
        return presetName;

      var items = new List<string>(GripCount + 1);
      if (Space != Space3.Rgb)
        items.Add(Space.ToName() ?? "");
      if (Progression != Progression.Linear)
        items.Add($"{Progression}");
      for (int i = 0; i < GripCount; i++)
      {
        var t = TypeAssistant<double>.FormatMax.Format(_grips[i].Parameter);
        // Uses the grip's Average colour, so a discontinuous grip is described by one colour
        // instead of its In and Out pair.
        var c = _grips[i].Average.ToNamedString();
        items.Add(t + ":" + c);
      }
      return string.Join(", ", items);
    }

    /// <summary>
    /// A new interaction object is created on every access.
    /// </summary>
    public override GripGradientInteraction Interaction => new GripGradientInteraction(this);

    #region Colour sampling

    /// <inheritdoc />
    protected override Colour ColourAtInternal(double gradientParameter)
    {
      // Gaussian skips the clamp below, so it evaluates the functions even outside the first and
      // last grip parameters.
      if (Progression == Progression.Gaussian)
        return Sample(gradientParameter);
      // Clamp to boundary across either/both sides.
      var lastGrip = _grips.Length - 1;
      // At or before the first grip it returns that grip's In colour, and at or after the last
      // grip it returns that grip's Out colour. A discontinuous end grip therefore shows In
      // exactly at the lower end and Out exactly at the upper end.
      if (gradientParameter <= _grips[0].Parameter)
        return _grips[0].In.WithSpace((Space)Space);
      if (gradientParameter >= _grips[lastGrip].Parameter)
        return _grips[lastGrip].Out.WithSpace((Space)Space);
      return Sample(gradientParameter);
    }
    /// <summary>
    /// Evaluates all four channel functions at t. Only alpha is clipped to [0, 1], and colour
    /// components are passed through as interpolated, including any spline overshoot.
    /// </summary>
    private Colour Sample(double t)
    {
      var c0 = _functions[0].Y(t);
      var c1 = _functions[1].Y(t);
      var c2 = _functions[2].Y(t);
      var cA = _functions[3].Y(t);
      return new Colour((Space)Space, c0, c1, c2, 0, (float) cA.Clip(0, 1));
    }

    #endregion


    /// <summary>
    /// Create an array containing the different components' underlying functions.
    /// </summary>
    public Function[] Interpolators()
    {
      return _functions.Duplicate();
    }

    #region Equality
    /// <inheritdoc />
    public override int GetHashCode()
    {
      // The hash comes from the text form, so it depends on the preset name or on space,
      // progression, grip parameters and grip colours.
      return ToString().GetHashCode();
    }
    /// <inheritdoc />
    public override bool Equals(object obj)
    {
      if (obj is not GripGradient gg)
        return false;
      
      return Equals(gg);
    }
    /// <inheritdoc />
    public bool Equals(GripGradient other)
    {
      // Compares space, grip count and progression, then each pair of grips by position.
      // Parameters match within NumbersBetween of 16, and In and Out colours must be equal. The
      // mapping is not part of the comparison.
      if (other == null) 
        return false;
      if (Space != other.Space) 
        return false;
      if (GripCount != other.GripCount) 
        return false;
      if (Progression != other.Progression) 
        return false;
      for (int i = 0; i < _grips.Length; i++)
      {
        var a = _grips[i];
        var b = other._grips[i];
        if (a.Parameter.NumbersBetween(b.Parameter) > 16) 
          return false;
        if (!a.In.Equals(b.In)) 
          return false;
        if (!a.Out.Equals(b.Out)) 
          return false;
      }
      return true;
    }

    /// <summary>
    /// Checks whether the two gradients could conceivably be "the same", if their grip parameters are compared
    /// in a normalized parent parameter domain rather than their own respective domains.
    /// </summary>
    public bool EqualsMapped(GripGradient other)
    {
      if (other == null)
        return false;
      if (Space != other.Space)
        return false;
      if (GripCount != other.GripCount)
        return false;
      if (Progression != other.Progression)
        return false;
      for (int i = 0; i < _grips.Length; i++)
      {
        var a = _grips[i];
        var b = other._grips[i];
        if (!a.In.Equals(b.In))
          return false;
        if (!a.Out.Equals(b.Out))
          return false;
      }
      // A single grip has no width to normalise, and its colours already matched above.
      if (GripCount == 1)
        return true;

      // Grips don't need to align, but they do need to correspond to each other.
      var (a0, a1) = IntrinsicDomain;
      var (b0, b1) = other.IntrinsicDomain;
      // Reciprocal of each domain width. A zero width gives infinity and NaN gives NaN, and either
      // one makes the gradients unequal.
      var ad = 1.0 / (a1 - a0);
      var bd = 1.0 / (b1 - b0);
      if (double.IsNaN(ad) || double.IsInfinity(ad))
        return false;
      if (double.IsNaN(bd) || double.IsInfinity(bd))
        return false;

      for (int i = 0; i < _grips.Length; i++)
      {
        var a = _grips[i];
        var b = other._grips[i];
        var at = (a.Parameter - a0) * ad;
        var bt = (b.Parameter - b0) * bd;
        // Positions are compared after scaling each domain to [0, 1]. Example: domain (0, 2) with
        // a grip at 1 gives 0.5, and domain (10, 14) with a grip at 12 also gives 0.5, so these
        // match.
        if (at.NumbersBetween(bt) > 16)
          return false;
      }
      return true;
    }


    #endregion


    #region Mutators

    /// <summary>
    /// Only the base mapping changes; grips and the existing channel functions are shared with the
    /// new instance, so nothing is resampled.
    /// </summary>
    public override Gradient Remap(GradientMapping mapping)
    {
      return new GripGradient(Progression, Space, _grips, mapping, _functions);
    }
    /// <summary>
    /// Creates a new gradient with internal parameters mapped between zero and one,
    /// achieved by changing the internal grip and mapping structures.
    /// </summary>
    public GripGradient NormaliseMapping()
    {
      // An identity mapping returns this. Otherwise each grip parameter is passed through
      // Mapping.InverseMap, and the new mapping is built from the current world bounds.
      if (Mapping.IsIdentity)
        return this;
      var p0 = Mapping.WorldLower;
      var p1 = Mapping.WorldUpper;
      var grips = new GradientGrip[_grips.Length];
      for (int i = 0; i < grips.Length; i++)
        grips[i] = _grips[i].WithParameter(Mapping.InverseMap(_grips[i].Parameter));
      return new GripGradient(Progression, Space, grips, new GradientMapping(p0, p1), null);
    }

    /// <summary>
    /// Returns this when the progression is unchanged. Otherwise the functions are rebuilt, because
    /// each GradientFunction bakes its progression into its interpolation.
    /// </summary>
    public GripGradient WithInterpolation(Progression interpolation)
    {
      if (Progression == interpolation)
        return this;
      return new GripGradient(interpolation, Space, _grips, Mapping, null);
    }

    /// <summary>
    /// Changing space requires every grip colour to be resampled into the new components, so the
    /// functions are rebuilt from null.
    /// </summary>
    public GripGradient WithSpace(Space3 space)
    {
      if (Space == space)
        return this;
      return new GripGradient(Progression, space, _grips, Mapping, null);
    }
    /// <summary>
    /// Replaces each discontinuous grip with a continuous one at the same parameter, using its
    /// Average colour. Returns this when no grip is discontinuous.
    /// </summary>
    public GripGradient WithContinuousGrips()
    {
      // See if all grips are already continuous.
      var allContinuous = true;
      for (int i = 0; i < _grips.Length; i++)
        if (!_grips[i].IsContinuous)
        {
          allContinuous = false;
          break;
        }
      if (allContinuous)
        return this;

      // If not, duplicate the grips and make them all continuous.
      var grips = _grips.Duplicate();
      for (int i = 0; i < grips.Length; i++)
        if (!grips[i].IsContinuous)
          grips[i] = new GradientGrip(grips[i].Parameter, grips[i].Average);
      return new GripGradient(Progression, Space, grips, Mapping, null);
    }
    public GripGradient InsertGrip(double parameter)
    {
      // Obtain a colour just before we do anything to the grips.
      var col = ColourAt(parameter);
      var grip = new GradientGrip(parameter, col);
      return InsertGrip(grip);
    }
    public GripGradient InsertGrip(GradientGrip grip)
    {
      if (grip == null) throw new ArgumentNullException("grip");
      // The new grip is appended last and then stable-sorted, so it lands after any existing grip
      // with the same parameter.
      var grips = StableSortGrips(_grips.Insert(GripCount, grip));
      return new GripGradient(Progression, Space, grips, Mapping, null);
    }
    /// <summary>
    /// Validates the index and refuses to remove the only grip, so the gradient keeps at least one
    /// grip.
    /// </summary>
    public GripGradient RemoveGrip(int index)
    {
      if (index < 0)
        throw new IndexOutOfRangeException("Grip index must be larger than or equal to zero");
      if (index >= GripCount)
        throw new IndexOutOfRangeException("Grip index must be smaller than grip count");
      if (GripCount == 1)
        throw new InvalidOperationException("You cannot remove the only grip from a gradient");
      var grips = _grips.RemoveAt(index);
      return new GripGradient(Progression, Space, grips, Mapping, null);
    }
    /// <summary>
    /// The replacement may carry a different parameter, so the array is re-sorted, and equal
    /// parameters keep their relative order.
    /// </summary>
    public GripGradient ReplaceGrip(int index, GradientGrip newGrip)
    {
      if (newGrip == null) throw new ArgumentNullException("newGrip");
      if (index < 0)
        throw new IndexOutOfRangeException("Grip index must be larger than or equal to zero");
      if (index >= GripCount)
        throw new IndexOutOfRangeException("Grip index must be smaller than grip count");
      var grips = _grips.Duplicate();
      grips[index] = newGrip;
      return new GripGradient(Progression, Space, StableSortGrips(grips), Mapping, null);
    }
    /// <summary>
    /// Finds the grips bracketing parameter, with the left one where left.Parameter &lt;= parameter
    /// &lt; right.Parameter. Before the first grip only right is set, at or after the last grip
    /// only left is set, and exactly at the first grip it gives the first two grips. Example with
    /// grips at 0, 0.5 and 1: 0.5 gives (0.5, 1), and 1 gives (1, null).
    /// </summary>
    public void SurroundingGrips(double parameter, out GradientGrip left, out GradientGrip right)
    {
      left = null;
      right = null;
      // Special end-cases
      if (_grips.Length == 1)
      {
        if (parameter < _grips[0].Parameter)
          right = _grips[0];
        else
          left = _grips[0];
        return;
      }
      if (parameter < _grips[0].Parameter)
      {
        right = _grips[0];
        return;
      }
      if (parameter.Equals(_grips[0].Parameter))
      {
        left = _grips[0];
        right = _grips[1];
        return;
      }
      if (parameter >= _grips.Last().Parameter)
      {
        left = _grips.Last();
        return;
      }
      // Middle cases
      for (int i = 0; i < GripCount-1; i++)
      {
        if (parameter >= _grips[i].Parameter && parameter < _grips[i + 1].Parameter)
        {
          left = _grips[i];
          right = _grips[i + 1];
          return;
        }
      }
      // Reached when no case matches. For example, NaN fails every comparison when the first grip
      // parameter is not NaN.
      throw new IndexOutOfRangeException("Ran out of gradient grips to enumerate.");
    }

    #endregion



    /// <summary>
    /// Both bounds go through Mapping.Map and are then sorted, so every drawing routine below can
    /// assume t0 &lt;= t1 and fill left to right.
    /// </summary>
    public override void Draw(Graphics graphics, RectangleF rectangle, double parameter0, double parameter1)
    {
      var t0 = Mapping.Map(parameter0);
      var t1 = Mapping.Map(parameter1);
      Maths.Sort(ref t0, ref t1);

      // If we have a one-value gradient, don't interpolate.
      if (_grips.Length == 1)
      {
        DrawSingleGrip(graphics, rectangle, parameter0, parameter1);
        return;
      }

      // If we have correct types, draw rects.
      switch (Progression)
      {
        case Progression.Immediate:
          DrawImmediate(graphics, rectangle, t0, t1);
          break;
        case Progression.Nearest:
          DrawNearest(graphics, rectangle, t0, t1);
          break;
        // Blocks are filled with LinearGradientBrush between adjacent grip colours, which matches
        // the Linear channel functions only when the channels are RGB.
        case Progression.Linear:
          // This one only works for "denatured colours"
          if (Space == Space3.Rgb)
            DrawLinear(graphics, rectangle, t0, t1);
          else
            base.Draw(graphics, rectangle, parameter0, parameter1);
          break;
        case Progression.Smooth:
        case Progression.Cubic:
        case Progression.Cyclic:
        case Progression.Gaussian:
          base.Draw(graphics, rectangle, parameter0, parameter1);
          break;
        // Thrown for any Progression value not listed above.
        default:
          throw new InvalidOperationException("Unrecognized interpolation style: " + Progression);
      }
    }

    #region Colour Drawing

    /// <summary>
    /// The whole rectangle gets the In colour if the grip is continuous or lies at or beyond t1. It
    /// gets the Out colour if the grip lies at or before t0. Otherwise the rectangle is split at
    /// the grip's pixel position into an In half and an Out half.
    /// </summary>
    private void DrawSingleGrip(Graphics graphics, RectangleF rectangle, double t0, double t1)
    {
      // Continuous
      if (_grips[0].IsContinuous || _grips[0].Parameter >= t1)
      {
        graphics.FillRectangle(_grips[0].In.ToEto(), rectangle);
        return;
      }
      // Transition outside
      if (_grips[0].Parameter <= t0)
      {
        graphics.FillRectangle(_grips[0].Out.ToEto(), rectangle);
        return;
      }
      // Discontinuous
      var x = ParameterToRectangle(rectangle, t0, t1, _grips[0].Parameter);
      var recI = RectangleF.FromSides(rectangle.Left, rectangle.Top, x, rectangle.Bottom);
      var recO = RectangleF.FromSides(x, rectangle.Top, rectangle.Right, rectangle.Bottom);
      graphics.FillRectangle(_grips[0].In.ToEto(), recI);
      graphics.FillRectangle(_grips[0].Out.ToEto(), recO);
    }
    /// <summary>Draw this gradient as a strip of discrete colours</summary>
    /// <param name="t0">Mapped t0 parameter of start</param>
    /// <param name="t1">Mapped t1 parameter of end</param>
    private void DrawImmediate(Graphics graphics, RectangleF rectangle, double t0, double t1)
    {
      // Steps between grips: left of the first grip shows its In colour, right of the last grip
      // shows its Out colour, and each interval holds the Out colour of its left grip. The
      // float.MinValue and float.MaxValue ends are open bounds that FillBlock clips to the frame.
      var i1 = GripCount - 1;
      var x0 = ParameterToRectangle(rectangle, t0, t1, _grips[0].Parameter);
      var x1 = ParameterToRectangle(rectangle, t0, t1, _grips[i1].Parameter);
      FillBlock(graphics, rectangle, float.MinValue, x0, _grips[0].In.ToEto(), _grips[0].In.ToEto());
      FillBlock(graphics, rectangle, x1, float.MaxValue, _grips[i1].Out.ToEto(), _grips[i1].Out.ToEto());
      for (int i = 0; i < _grips.Length - 1; i++)
      {
        var p0 = ParameterToRectangle(rectangle, t0, t1, _grips[i].Parameter);
        var p1 = ParameterToRectangle(rectangle, t0, t1, _grips[i + 1].Parameter);
        FillBlock(graphics, rectangle, p0, p1, _grips[i].Out.ToEto(), _grips[i].Out.ToEto());
      }
    }

    /// <summary>
    /// Each grip owns the span from the midpoint with its previous grip to the midpoint with its
    /// next grip. Example: grips at pixels 100 and 200 meet at 150. A discontinuous grip shows In
    /// left of its own position and Out right of it.
    /// </summary>
    private void DrawNearest(Graphics graphics, RectangleF rectangle, double t0, double t1)
    {
      var i1 = _grips.Length - 1;
      for (int i = 0; i < _grips.Length; i++)
      {
        var x  = ParameterToRectangle(rectangle, t0, t1, _grips[i].Parameter);
        var x0 = float.MinValue;
        var x1 = float.MaxValue;
        if (i > 0)
          x0 = ParameterToRectangle(rectangle, t0, t1, _grips[i - 1].Parameter);
        if (i < i1)
          x1 = ParameterToRectangle(rectangle, t0, t1, _grips[i + 1].Parameter);
        // At an open end the midpoint is still far outside the frame, so FillBlock clips it to the
        // frame edge.
        x0 = 0.5f * (x0 + x);
        x1 = 0.5f * (x1 + x);
        if (_grips[i].IsContinuous)
          FillBlock(graphics, rectangle, x0, x1, _grips[i].In.ToEto(), _grips[i].In.ToEto());
        else
        {
          FillBlock(graphics, rectangle, x0, x, _grips[i].In.ToEto(), _grips[i].In.ToEto());
          FillBlock(graphics, rectangle, x, x1, _grips[i].Out.ToEto(), _grips[i].Out.ToEto());
        }
      }
    }

    /// <summary>
    /// Left of the first grip and right of the last grip are solid colours. Each interval ramps
    /// from the left grip's Out colour to the right grip's In colour.
    /// </summary>
    private void DrawLinear(Graphics graphics, RectangleF rectangle, double t0, double t1)
    {
      var i1 = GripCount - 1;
      var x0 = ParameterToRectangle(rectangle, t0, t1, _grips[0].Parameter);
      var x1 = ParameterToRectangle(rectangle, t0, t1, _grips[i1].Parameter);
      FillBlock(graphics, rectangle, float.MinValue, x0, _grips[0].In.ToEto(), _grips[0].In.ToEto());
      FillBlock(graphics, rectangle, x1, float.MaxValue, _grips[i1].Out.ToEto(), _grips[i1].Out.ToEto());
      for (int i = 0; i < _grips.Length - 1; i++)
      {
        var p0 = ParameterToRectangle(rectangle, t0, t1, _grips[i].Parameter);
        var p1 = ParameterToRectangle(rectangle, t0, t1, _grips[i + 1].Parameter);
        FillBlock(graphics, rectangle, p0, p1, _grips[i].Out.ToEto(), _grips[i + 1].In.ToEto());
      }
      
      // Draw the grips last, makes them more visible.
      for (int i = 0; i < _grips.Length; i++)
      {
        var x = ParameterToRectangle(rectangle, t0, t1, _grips[i].Parameter);
        // Lines are drawn only strictly inside the rectangle, so grips at or past an edge get no
        // marker.
        if (x > rectangle.Left && x < rectangle.Right)
          graphics.DrawLine(_grips[i].In.ToEto(), x, rectangle.Top, x, rectangle.Bottom);
      }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Converts a parameter to a pixel position within the provided control,
    /// accounting for rectangle offset and width.
    /// </summary>
    private static float ParameterToRectangle(RectangleF rec, double t0, double t1, double t)
    {
      // Linear map from [t0, t1] onto the rectangle's width. Example: t0 = 0, t1 = 1, X = 10,
      // Width = 200 and t = 0.25 give 10 + 0.25 × 200 = 60.
      t = (t - t0) / (t1 - t0);
      t = rec.X + t * rec.Width;
      return (float) t;
    }
    /// <summary>
    /// Paint a block within the gradient rectangle.
    /// </summary>
    private static void FillBlock(Graphics graphics, RectangleF frame, float x0, float x1, Color c0, Color c1)
    {
      // If not visible, skip right ahead
      if (x1 <= frame.Left)
        return;
      // Blocks lying entirely left or right of the frame are skipped before any allocation.
      if (x0 >= frame.Right)
        return;
      
      // Ensure the block actually stick into the draw area,
      // but extend it by a half pixel (ish) so they are guaranteed to fill without edge artifacts.
      var pixsz = 0.4f / graphics.ScaleFactor();
      var rectangle = RectangleF.FromSides(
        Math.Max(x0, frame.Left) - pixsz, 
        frame.Top, 
        Math.Min(x1, frame.Right) + pixsz,
        frame.Bottom);
      // Another easy check.
      if (rectangle.Width <= 0f)
        return;
      
      // Paint a constant colour if both ends are the same.
      if (c0.Equals(c1))
      {
        graphics.FillRectangle(c0, rectangle);
        return;
      }

      // The brush ends use the unclamped x0 and x1, so a partly visible ramp keeps its true colour
      // positions. The callers shown here pass open ends only with equal colours, which take the
      // solid path above.
      var p0 = new PointF(x0, frame.Y);
      var p1 = new PointF(x1, frame.Y);
      // The brush is disposed right after the fill.
      using (Brush brush = new LinearGradientBrush(c0, c1, p0, p1))
        graphics.FillRectangle(brush, rectangle);
    }

    #endregion

    /// <summary>
    /// Only space, progression and grips are written after the base data. The channel functions are
    /// not stored; they are rebuilt when loaded.
    /// </summary>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Integer32("Space", (int)Space);
      writer.Integer32("Interpolation", (int)Progression);
      writer.StorableArray("Grips", _grips);
    }

    /// <summary>
    /// EnsureMapping runs inside the base constructor argument so the base class can read a Mapping
    /// node. Grips are used in their stored order without sorting.
    /// </summary>
    public GripGradient(IReader reader)
      : base(EnsureMapping(reader))
    {
      Space = (Space3)reader.Integer32("Space");
      Progression = (Progression)reader.Integer32("Interpolation");
      _grips = reader.StorableArray<GradientGrip>("Grips");
      // _functions has not been assigned in this constructor, so the four channel functions are
      // always built here, just as in the private constructor.
      if (_functions.IsNullOrEmpty())
      {
        GripsToSamples(Space, _grips, out var x, out var c0, out var c1, out var c2, out var cA);
        _functions = new GradientFunction[4];
        if (_functions[0] == null)
          _functions[0] = new GradientFunction(Progression, x, c0);
        if (_functions[1] == null)
          _functions[1] = new GradientFunction(Progression, x, c1);
        if (_functions[2] == null)
          _functions[2] = new GradientFunction(Progression, x, c2);
        if (_functions[3] == null)
          _functions[3] = new GradientFunction(Progression, x, cA);
      }
    }

    /// <summary>
    /// When no Mapping node exists and the reader can also be written to, it writes a mapping
    /// spanning the lowest to highest grip parameter, just as DefaultMapping does. A reader that is
    /// not a writer is returned unchanged.
    /// </summary>
    private static IReader EnsureMapping(IReader reader)
    {
      // Early versions of the gradient did not have mapping objects.
      // To avoid creating a specific de-serialiser for this type,
      // we simply check for that node and insert a mapping if needed.
      if (!reader.HasNode("Mapping"))
      {
        if (reader is IWriter w)
        {
          var grips = reader.StorableArray<GradientGrip>("Grips");
          var p0 = double.PositiveInfinity;
          var p1 = double.NegativeInfinity;
          foreach (var grip in grips)
          {
            p0 = Math.Min(p0, grip.Parameter);
            p1 = Math.Max(p1, grip.Parameter);
          }
          var mapping = new GradientMapping(p0, p1);
          w.Storable("Mapping", mapping);
        }
      }
      return reader;
    }

    /// <summary>Piecewise interpolation function for colour gradients.</summary>
    [IoId("00000000-ec2e-4160-994d-42d096926d7b")]
    public sealed class GradientFunction : FunctionWithCaching
    {
      /// <summary>
      /// Metadata for the channel function, marked with Rank.Hidden.
      /// </summary>
      private static readonly Nomen _nomen = new Nomen("Gradient Channel", "An interpolation function encoding a colour channel in a gradient.",
        "Functions", "Piecewise", 0, Rank.Hidden);

      /// <summary>
      /// Sorted copies of the samples, taken before any duplicate handling. Store and
      /// DomainEstimate use these, not the adjusted arrays inside _interpolation.
      /// </summary>
      private readonly double[] _x;
      private readonly double[] _y;
      private readonly IInterpolation _interpolation;

      /// <summary>
      /// Each progression below first deals with equal x values, which come from discontinuous
      /// grips. Loops run from the end so that RemoveAt never shifts an index still to be visited.
      /// </summary>
      public GradientFunction(Progression progression, double[] x, double[] y)
        : base(_nomen)
      {
        Progression = progression;
        _x = x.Duplicate();
        _y = y.Duplicate();
        Array.Sort(_x, _y); // mutates _x and _y
        // Unsorted samples are interpolated from the sorted copies. Sorted ones are kept as given,
        // since Array.Sort may swap the In and Out samples at a shared parameter.
        if (!x.SequenceEqual(_x))
        {
          x = _x.Duplicate();
          y = _y.Duplicate();
        }
        
        switch (progression)
        {
          // Removes the earlier sample of each duplicate, so the step takes the later, or Out,
          // value. Example: x [0, 0.5, 0.5, 1] with y [a, b, c, d] becomes x [0, 0.5, 1] with y
          // [a, c, d].
          case Progression.Immediate: // Step interpolation (discrete)
            // Remove consecutive duplicate values in x
            for (int i = x.Length - 2; i >= 0; i--)
              if(x[i].Equals(x[i+1]))
              {
                x = x.RemoveAt(i);
                y = y.RemoveAt(i);
              }
            _interpolation = StepInterpolation.InterpolateSorted(x, y);
            break;

          // Instead of dropping a sample, it nudges a duplicate pair apart with Prev(16) and
          // Next(16), so both the In value and the Out value survive on either side of the grip.
          case Progression.Nearest:
            // Force consecutive entries to align
            for (int i = x.Length - 2; i >= 0; i--)
              if (x[i].Equals(x[i+1]))
              {
                x[i] = x[i].Prev(16);
                x[i + 1] = x[i + 1].Next(16);
              }
            _interpolation = NearestInterpolation.InterpolateSorted(x, y);
            break;

          case Progression.Linear:
            // Force consecutive entries to align
            for (int i = x.Length - 2; i >= 0; i--)
              if (x[i].Equals(x[i+1]))
              {
                x[i] = x[i].Prev(16);
                x[i + 1] = x[i+1].Next(16);
              }
            // Create an eval+2 range of data that extends outside.
            // This locally enforces linearity and slopes outside the intrinsic range.
            var ex = new double[x.Length + 2];
            var ey = new double[x.Length + 2];
            Array.Copy(x, 0, ex, 1, x.Length);
            Array.Copy(y, 0, ey, 1, y.Length);
            ex[0] = x[0] - 10.0;
            ex[ex.Length - 1] = x[x.Length - 1] + 10.0;
            ey[0] = y[0];
            ey[ey.Length - 1] = y[y.Length - 1];
            _interpolation = LinearSpline.InterpolateSorted(ex, ey);
            break;

          // A duplicate pair collapses into one sample holding the mean of the two values.
          // Example: 0.2 and 0.6 at one x become 0.4. Monotone derivatives are then computed for
          // the merged samples.
          case Progression.Smooth: // Monotone spline (cannot overshoot)
            for (int i = x.Length - 2; i >= 0; i--)
              if (x[i].Equals(x[i+1]))
              {
                y[i+1] = 0.5 * y[i] + 0.5 * y[i+1];
                x = x.RemoveAt(i);
                y = y.RemoveAt(i);
              }
            _interpolation = CubicSpline.InterpolateHermiteSorted(x, y, InterpolationFunction.ComputeMonotoneCubicDerivatives(x, y));
            break;

          // Same merge as Smooth, and then the slope is clamped to zero at both ends.
          case Progression.Cubic: // Cubic spline
            for (int i = x.Length - 2; i >= 0; i--)
              if (x[i].Equals(x[i+1]))
              {
                y[i+1] = 0.5 * y[i] + 0.5 * y[i+1];
                x = x.RemoveAt(i);
                y = y.RemoveAt(i);
              }
            _interpolation = CubicSpline.InterpolateBoundariesSorted(x, y, 
              SplineBoundaryCondition.FirstDerivative, 0.0, 
              SplineBoundaryCondition.FirstDerivative, 0.0);
            break;

          // A natural spline supplies end slopes; half of each is taken and the halves are summed,
          // giving the mean. Using that one slope at both ends makes the slope at the start equal
          // the slope at the end.
          case Progression.Cyclic: // Periodic monotone spline
            for (int i = x.Length - 2; i >= 0; i--)
              if (x[i].Equals(x[i+1]))
              {
                y[i+1] = 0.5 * y[i] + 0.5 * y[i+1];
                x = x.RemoveAt(i);
                y = y.RemoveAt(i);
              }
            var ns = CubicSpline.InterpolateNaturalSorted(x, y);
            // Estimate derivatives at boundaries.
            // I don't know why, but these estimators are drastically better than anything else,
            // even though it's the exact same formula as in "Smooth".
            var d0 = 0.5 * ns.Differentiate(x.First());
            var d1 = 0.5 * ns.Differentiate( x.Last());
            // Match derivatives at boundaries to make a seamless interval
            var d = (d0 + d1);
            _interpolation = CubicSpline.InterpolateBoundariesSorted(x, y,
              SplineBoundaryCondition.FirstDerivative, d, 
              SplineBoundaryCondition.FirstDerivative, d);
            break;

          // kx and ky both start as copies of y. At each duplicate kx drops the later value and ky
          // drops the earlier one. Example: y [a, b, c, d] with x [0, 1, 1, 2] gives x [0, 1, 2],
          // kx [a, b, d] and ky [a, c, d].
          case Progression.Gaussian: // Gaussian interpolator
            var kx = y.Duplicate();
            var ky = y.Duplicate();
            for (int i = x.Length - 2; i >= 0; i--)
              if (x[i].Equals(x[i + 1]))
              {
                x = x.RemoveAt(i);
                kx = kx.RemoveAt(i + 1);
                ky = ky.RemoveAt(i);
              }
            _interpolation = new GaussianInterpolation(x, kx, ky);
            break;
        }
      }

      /// <summary>
      /// Saves the sorted samples and the progression. Loading runs the main constructor, so the
      /// duplicate handling and the interpolation are rebuilt.
      /// </summary>
      public override void Store(IWriter writer)
      {
        writer.Number64Array("X", _x);
        writer.Number64Array("Y", _y);
        writer.Integer32("Progression", (int)Progression);
      }

      public GradientFunction(IReader reader)
        : this((Progression)reader.Integer32("Progression"),
          reader.Number64Array("X"), reader.Number64Array("Y"))
      { }
      public Progression Progression { get; }

      /// <summary>
      /// x bounds are the first and last sorted sample. y bounds come from evaluating Y at the
      /// points produced by x0.ArrayTo(x1, 1_000), ignoring NaN. If every value is NaN, y0 stays at
      /// +infinity and y1 at -infinity.
      /// </summary>
      public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
      {
        x0 = _x.First();
        x1 = _x.Last();
        y0 = double.PositiveInfinity;
        y1 = double.NegativeInfinity;
        foreach (var x in x0.ArrayTo(x1, 1_000))
        {
          var y = Y(x);
          if (!double.IsNaN(y))
          {
            y0 = Math.Min(y0, y);
            y1 = Math.Max(y1, y);
          }
        }
      }
      public override double Y(double x)
      {
        return _interpolation.Interpolate(x);
      }

      /// <summary>
      /// Bounds are ordered first. The interpolation integrates directly when it supports
      /// integration; otherwise the base implementation is used.
      /// </summary>
      public override double Integrate(double x0, double x1)
      {
        Maths.Sort(ref x0, ref x1);
        if (_interpolation.SupportsIntegration)
          return _interpolation.Integrate(x0, x1);
        return base.Integrate(x0, x1);
      }
    }
  }
}
