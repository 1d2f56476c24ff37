/*
 * Describes a colour gradient as grips sorted by parameter, each with an In and Out colour, and
 * samples it through four per-channel interpolators: channels 0, 1 and 2 plus alpha, worked out in
 * the gradient's colour space. The constructors copy and sort the grips, then build the
 * interpolators once for the chosen Progression; ColourAt clamps to the end grips and evaluates
 * them in between. Instances never change after construction, so every editing method (Remap,
 * InsertGrip, RemoveGrip, ReplaceGrip, WithSpace and so on) builds a new gradient. Gradients
 * convert to text through ToString and TryParseGripGradient, and are saved through Store and the
 * reader constructor. Drawing fills Eto rectangles directly for step, nearest and RGB linear
 * gradients, and uses the base class for the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using Eto.Drawing;
using GrasshopperIO;
using MathNet.Numerics.Interpolation;
using Color = Eto.Drawing.Color;
using Math = System.Math;
using Grasshopper.Extensions;
using Grasshopper.Types.Functions.Standard;

namespace Grasshopper.Types.Colour
{
  /// <summary>
  /// Gradient defined by grips. Equality compares space, progression and each grip in sorted order.
  /// </summary>
  [IoId("00000000-078F-4D74-9913-1149129256C2")]
  public sealed class GripGradient : Gradient, IEquatable<GripGradient>
  {
    /// <summary>
    /// Grips sorted ascending by Parameter, with equal parameters kept in their input order. Every
    /// path that reads this field assumes at least one element, and the main constructor enforces
    /// that.
    /// </summary>
    private readonly GradientGrip[] _grips;
    /// <summary>
    /// Exactly four curves, in the order channel 0, channel 1, channel 2, alpha. They are built
    /// from _grips at construction, and Sample reads them by index 0 to 3.
    /// </summary>
    private readonly IInterpolation[] _interpolators;

    /// <summary>
    /// Pairs parameters and colours by position, so the first parameter goes with the first colour.
    /// </summary>
    public GripGradient(Progression interpolation, Space space, IEnumerable<double> parameters, IEnumerable<Color> colours)
      : this(interpolation, space, CreateGripArray(parameters, colours))
    { }

    /// <summary>
    /// Both sequences are read into lists once before their counts are compared. For example,
    /// parameters {0, 1} with a single colour throw an ArgumentException.
    /// </summary>
    private static GradientGrip[] CreateGripArray(IEnumerable<double> gp, IEnumerable<Color> gc)
    {
      if (gp == null) throw new ArgumentNullException("gp");
      if (gc == null) throw new ArgumentNullException("gc");

      var guidedParameters = new List<double>(gp);
      var guidedColours = new List<Color>(gc);
      if (guidedParameters.Count != guidedColours.Count) throw new ArgumentException("gp and gc must have the same length");

      var result = new GradientGrip[guidedParameters.Count];
      for (var i = 0; i < guidedParameters.Count; i++)
        result[i] = new GradientGrip(guidedParameters[i], guidedColours[i]);
      return result;
    }

    /// <summary>
    /// Checks run before anything is built: a null array, an empty array, the CMYK space, and null
    /// grips all throw.
    /// </summary>
    public GripGradient(Progression interpolation, Space space, params GradientGrip[] grips)
    {
      if (grips == null) throw new ArgumentNullException("grips");
      if (grips.Length == 0) throw new ArgumentException("grips array must contain at least one grip.");
      if (space == Space.Cmyk) throw new ArgumentException(string.Format("The {0} colour space is not supported on gradients.", space));

      Space = space;
      Progression = interpolation;

      foreach (var g in grips)
        if (g == null) throw new ArgumentException("Grips array may not contain nulls.");

      // Sorting and curve building work on the result of Duplicate rather than on the caller's
      // array.
      _grips = grips.Duplicate();
      StableSortGrips(_grips);

      _interpolators = CreateCurves(interpolation, space, _grips);
    }

    /// <summary>
    /// Bubble sort that restarts from the front after every swap. For example, parameters 2, 1a, 1b
    /// become 1a, 2, 1b and then 1a, 1b, 2, so grips that share a parameter keep their relative
    /// order.
    /// </summary>
    private static void StableSortGrips(GradientGrip[] grips)
    {
      bool swapped;
      do
      {
        swapped = false;
        for (var i = 0; i < grips.Length - 1; i++)
        {
          // Neighbours with equal parameters never swap, which keeps the sort stable. Two grips at
          // the same parameter therefore stay in the order they were given.
          if (grips[i].Parameter <= grips[i + 1].Parameter) continue;

          grips.Swap(i, i + 1);
          swapped = true;
          // Breaking out here sends the next pass back to index 0. The loop ends only after a full
          // pass with no inversion.
          break;
        }
      } while (swapped);
    }
    
    /// <summary>
    /// Chooses the per-channel curves for a progression. An unrecognised Progression value throws.
    /// </summary>
    private static IInterpolation[] CreateCurves(Progression interpolation, Space space, GradientGrip[] grips)
    {
      // A single grip ignores the progression and gets constant or one-step curves.
      if (grips.Length == 1) return SingletonInterpolationCurves(space, grips);

      switch (interpolation)
      {
        case Progression.Immediate:
          return ImmediateInterpolationCurves(space, grips);
        case Progression.Nearest:
          return NearestInterpolationCurves(space, grips);
        case Progression.Linear:
          return LinearInterpolationCurves(space, grips);
        case Progression.Smooth:
          return SmoothInterpolationCurves(space, grips);
        case Progression.Cubic:
          return CubicInterpolationCurves(space, grips);
        case Progression.Cyclic:
          return CyclicInterpolationCurves(space, grips);
        case Progression.Gaussian:
          return GaussianInterpolationCurves(space, grips);
      }

      throw new ArgumentException(string.Format("Unknown interpolation scheme: '{0}'", interpolation));
    }

    /// <summary>
    /// Fills one sample per grip from its Average colour, converted to the target space.
    /// Discontinuous grips therefore lose the split between their In and Out colours in the
    /// progressions that use this helper.
    /// </summary>
    private static void GripsToSamples(Space space, GradientGrip[] grips, out double[] x, out double[] c0, out double[] c1, out double[] c2, out double[] cA)
    {
      x = new double[grips.Length];
      c0 = new double[grips.Length];
      c1 = new double[grips.Length];
      c2 = new double[grips.Length];
      cA = new double[grips.Length];

      for (var i = 0; i < grips.Length; i++)
      {
        // Indexes 0 to 2 are the colour channels of the converted colour. Alpha is stored
        // separately in cA.
        var col = grips[i].Average.WithSpace(space);
        x[i] = grips[i].Parameter;
        c0[i] = col[0];
        c1[i] = col[1];
        c2[i] = col[2];
        cA[i] = col.Alpha;
      }
    }

    /// <summary>
    /// With a continuous grip, every parameter gets its In colour. Otherwise a step curve yields In
    /// below the grip parameter and Out from the grip onward.
    /// </summary>
    private static IInterpolation[] SingletonInterpolationCurves(Space space, GradientGrip[] grips)
    {
      var inn = grips[0].In.WithSpace(space);
      var out_ = grips[0].Out.WithSpace(space);

      if (grips[0].IsContinuous)
      {
        // colour is an average and doesnt have any distinct sides
        return new IInterpolation[] {
          new ConstantInterpolation(inn[0]),
          new ConstantInterpolation(inn[1]),
          new ConstantInterpolation(inn[2]),
          new ConstantInterpolation(inn.Alpha)
        };
      }

      // Using double.MinValue as the first knot makes the In value cover every parameter below the
      // grip.
      var switchx = new[] { double.MinValue, grips[0].Parameter };
      return new IInterpolation[]
      {
        StepInterpolation.InterpolateSorted(switchx, new double[] { inn[0], out_[0] }),
        StepInterpolation.InterpolateSorted(switchx, new double[] { inn[1], out_[1] }),
        StepInterpolation.InterpolateSorted(switchx, new double[] { inn[2], out_[2] }),
        StepInterpolation.InterpolateSorted(switchx, new double[] { inn.Alpha, out_.Alpha })
      };
    }

    /// <summary>
    /// Step curves built from each grip's Out colour, so a grip's Out holds until the next grip.
    /// Below the first grip, ColourAt returns the first In without reaching these curves.
    /// </summary>
    private static IInterpolation[] ImmediateInterpolationCurves(Space space, GradientGrip[] grips)
    {
      var x = grips.Convert(g => g.Parameter);
      var samples = grips.Convert(g => g.Out.WithSpace(space));
      var c0 = samples.Convert(k => k[0]);
      var c1 = samples.Convert(k => k[1]);
      var c2 = samples.Convert(k => k[2]);
      var cA = samples.Convert(k => (double)k.Alpha);

      var c0ʹ = StepInterpolation.InterpolateSorted(x, c0);
      var c1ʹ = StepInterpolation.InterpolateSorted(x, c1);
      var c2ʹ = StepInterpolation.InterpolateSorted(x, c2);
      var cAʹ = StepInterpolation.InterpolateSorted(x, cA);

      return new IInterpolation[] { c0ʹ, c1ʹ, c2ʹ, cAʹ };
    }

    /// <summary>
    /// A discontinuous grip adds two samples at the same parameter, In first and then Out. A
    /// continuous grip adds only its In.
    /// </summary>
    private static IInterpolation[] NearestInterpolationCurves(Space space, GradientGrip[] grips)
    {
      var x = new List<double>(grips.Length);
      var c0 = new List<double>(grips.Length);
      var c1 = new List<double>(grips.Length);
      var c2 = new List<double>(grips.Length);
      var cA = new List<double>(grips.Length);

      for (var i = 0; i < grips.Length; i++)
      {
        var inn = grips[i].In.WithSpace(space);

        x.Add(grips[i].Parameter);
        c0.Add(inn[0]);
        c1.Add(inn[1]);
        c2.Add(inn[2]);
        cA.Add(inn.Alpha);

        if (!grips[i].IsContinuous)
        {
          var out_ = grips[i].Out.WithSpace(space);

          x.Add(grips[i].Parameter);
          c0.Add(out_[0]);
          c1.Add(out_[1]);
          c2.Add(out_[2]);
          cA.Add(out_.Alpha);
        }
      }

      var c0ʹ = NearestInterpolation.InterpolateSorted(x.ToArray(), c0.ToArray());
      var c1ʹ = NearestInterpolation.InterpolateSorted(x.ToArray(), c1.ToArray());
      var c2ʹ = NearestInterpolation.InterpolateSorted(x.ToArray(), c2.ToArray());
      var cAʹ = NearestInterpolation.InterpolateSorted(x.ToArray(), cA.ToArray());

      return new IInterpolation[] { c0ʹ, c1ʹ, c2ʹ, cAʹ };
    }

    /// <summary>
    /// Builds a LinearSpline with one more knot than there are grips. Knot 0 lies below the first
    /// grip and is flat at the first In. The knot at grip i starts from grip i's Out and slopes
    /// toward grip i+1's In. For example, a red Out at 0 and a blue In at 1 give a colour halfway
    /// between them at 0.5.
    /// </summary>
    private static IInterpolation[] LinearInterpolationCurves(Space space, GradientGrip[] grips)
    {
      var x = new double[grips.Length + 1];

      var c0ʹ = new double[grips.Length + 1];
      var c1ʹ = new double[grips.Length + 1];
      var c2ʹ = new double[grips.Length + 1];
      var cAʹ = new double[grips.Length + 1];

      var c0ʺ = new double[grips.Length];
      var c1ʺ = new double[grips.Length];
      var c2ʺ = new double[grips.Length];
      var cAʺ = new double[grips.Length];

      // Writes a knot with a zero slope. It is used only for the leading flat knot.
      Action<int, double, Colour> add1 = (ι, κ, α) =>
      {
        α = α.WithSpace(space);
        x[ι] = κ;
        c0ʹ[ι] = α[0];
        c1ʹ[ι] = α[1];
        c2ʹ[ι] = α[2];
        cAʹ[ι] = α.Alpha;
        if (ι < grips.Length)
        {
          c0ʺ[ι] = 0.0;
          c1ʺ[ι] = 0.0;
          c2ʺ[ι] = 0.0;
          cAʺ[ι] = 0.0;
        }
      };

      // Writes a knot at κ with colour α, plus a slope that reaches β at τ. Slopes exist only for
      // the first grips.Length knots, so the final knot stores a value but no slope.
      Action<int, double, double, Colour, Colour> add2 = (ι, κ, τ, α, β) =>
      {
        α = α.WithSpace(space);
        β = β.WithSpace(space);
        x[ι] = κ;
        c0ʹ[ι] = α[0];
        c1ʹ[ι] = α[1];
        c2ʹ[ι] = α[2];
        cAʹ[ι] = α.Alpha;
        if (ι < grips.Length)
        {
          // Equal end colours give a flat segment without evaluating the quotient.
          if (α.Equals(β))
          {
            c0ʺ[ι] = 0.0;
            c1ʺ[ι] = 0.0;
            c2ʺ[ι] = 0.0;
            cAʺ[ι] = 0.0;
          }
          else
          {
            c0ʺ[ι] = (β[0] - α[0]) / (τ - κ);
            c1ʺ[ι] = (β[1] - α[1]) / (τ - κ);
            c2ʺ[ι] = (β[2] - α[2]) / (τ - κ);
            cAʺ[ι] = (β.Alpha - α.Alpha) / (τ - κ);
          }
        }
      };

      var t0 = grips[0].Parameter;
      // The smaller of the two candidates puts the leading knot no higher than t0 - 1.
      var s0 = Math.Min(t0.Prev(1000), t0 - 1.0);
      add1(0, s0, grips[0].In);

      for (var ί = 0; ί < grips.Length; ί++)
      {
        var t1 = grips[ί].Parameter;
        // The last grip has no successor, so s1 and c2 get placeholder values. The slope they
        // would produce is never stored, because add2 skips slopes for the final knot.
        var s1 = t1.Next(1000);
        var c1 = grips[ί].Out;
        var c2 = c1;

        if (ί < grips.Length - 1)
        {
          s1 = grips[ί + 1].Parameter;
          c2 = grips[ί + 1].In;
        }

        add2(ί + 1, t1, s1, c1, c2);
      }

      var c0ʹʹ = new LinearSpline(x, c0ʹ, c0ʺ);
      var c1ʹʹ = new LinearSpline(x, c1ʹ, c1ʺ);
      var c2ʹʹ = new LinearSpline(x, c2ʹ, c2ʺ);
      var cAʹʹ = new LinearSpline(x, cAʹ, cAʺ);

      return new IInterpolation[] { c0ʹʹ, c1ʹʹ, c2ʹʹ, cAʹʹ };
    }

    /// <summary>
    /// Hermite spline through each grip's Average colour, with tangents taken from
    /// InterpolationFunction.ComputeMonotoneCubicDerivatives for each channel.
    /// </summary>
    private static IInterpolation[] SmoothInterpolationCurves(Space space, GradientGrip[] grips)
    {
      double[] x, c0, c1, c2, cA;
      GripsToSamples(space, grips, out x, out c0, out c1, out c2, out cA);

      var zero = new IInterpolation[]
      {
        CubicSpline.InterpolateHermiteSorted(x, c0, InterpolationFunction.ComputeMonotoneCubicDerivatives(x, c0)),
        CubicSpline.InterpolateHermiteSorted(x, c1, InterpolationFunction.ComputeMonotoneCubicDerivatives(x, c1)),
        CubicSpline.InterpolateHermiteSorted(x, c2, InterpolationFunction.ComputeMonotoneCubicDerivatives(x, c2)),
        CubicSpline.InterpolateHermiteSorted(x, cA, InterpolationFunction.ComputeMonotoneCubicDerivatives(x, cA))
      };

      return zero;
    }

    /// <summary>
    /// Cubic spline through each grip's Average colour, clamped to a first derivative of zero at
    /// both the first and last grip, so every channel arrives flat at the ends.
    /// </summary>
    private static IInterpolation[] CubicInterpolationCurves(Space space, GradientGrip[] grips)
    {
      double[] x, c0, c1, c2, cA;
      GripsToSamples(space, grips, out x, out c0, out c1, out c2, out cA);

      var zero = new IInterpolation[]
      {
        CubicSpline.InterpolateBoundariesSorted(x, c0, SplineBoundaryCondition.FirstDerivative, 0d, SplineBoundaryCondition.FirstDerivative, 0d),
        CubicSpline.InterpolateBoundariesSorted(x, c1, SplineBoundaryCondition.FirstDerivative, 0d, SplineBoundaryCondition.FirstDerivative, 0d),
        CubicSpline.InterpolateBoundariesSorted(x, c2, SplineBoundaryCondition.FirstDerivative, 0d, SplineBoundaryCondition.FirstDerivative, 0d),
        CubicSpline.InterpolateBoundariesSorted(x, cA, SplineBoundaryCondition.FirstDerivative, 0d, SplineBoundaryCondition.FirstDerivative, 0d)
      };

      return zero;
    }

    /// <summary>
    /// First fits a natural spline to find the slopes at both ends, then averages them. The clamped
    /// spline uses that average at both the start and the end, so the curve leaves the last grip
    /// with the slope it has at the first. For example, a start slope of 2 and an end slope of -1
    /// give 0.5 at both ends.
    /// </summary>
    private static IInterpolation[] CyclicInterpolationCurves(Space space, GradientGrip[] grips)
    {
      double[] x;
      // The local function captures x. It may only be called after GripsToSamples has assigned x.
      double ComputeDerivative(double[] y)
      {
        var cyc = CubicSpline.InterpolateNaturalSorted(x, y);
        var start = 0.5 * cyc.Differentiate(x.First());
        var end = 0.5 * cyc.Differentiate(x.Last());
        return start + end;
      }

      double[] c0, c1, c2, cA;
      GripsToSamples(space, grips, out x, out c0, out c1, out c2, out cA);

      var d0 = ComputeDerivative(c0);
      var d1 = ComputeDerivative(c1);
      var d2 = ComputeDerivative(c2);
      var dA = ComputeDerivative(cA);

      // grr ... generating a normal looking cubic spline for all the channels .. ggrr
      var zero = new IInterpolation[]
      {
        CubicSpline.InterpolateBoundariesSorted(x, c0, SplineBoundaryCondition.FirstDerivative, d0, SplineBoundaryCondition.FirstDerivative, d0),
        CubicSpline.InterpolateBoundariesSorted(x, c1, SplineBoundaryCondition.FirstDerivative, d1, SplineBoundaryCondition.FirstDerivative, d1),
        CubicSpline.InterpolateBoundariesSorted(x, c2, SplineBoundaryCondition.FirstDerivative, d2, SplineBoundaryCondition.FirstDerivative, d2),
        CubicSpline.InterpolateBoundariesSorted(x, cA, SplineBoundaryCondition.FirstDerivative, dA, SplineBoundaryCondition.FirstDerivative, dA)
      };
      return zero;
    }

    /// <summary>
    /// Passes each grip's In and Out values separately to GaussianInterpolation, one instance per
    /// channel.
    /// </summary>
    private static IInterpolation[] GaussianInterpolationCurves(Space space, GradientGrip[] grips)
    {
      var x0 = new double[grips.Length];
      var c0I = new double[grips.Length];
      var c0O = new double[grips.Length];
      var c1I = new double[grips.Length];
      var c1O = new double[grips.Length];
      var c2I = new double[grips.Length];
      var c2O = new double[grips.Length];
      var cAI = new double[grips.Length];
      var cAO = new double[grips.Length];

      for (var i = 0; i < grips.Length; i++)
      {
        var inn = grips[i].In.WithSpace(space);
        var out_ = grips[i].Out.WithSpace(space);

        x0[i] = grips[i].Parameter;
        c0I[i] = inn[0];
        c0O[i] = out_[0];
        c1I[i] = inn[1];
        c1O[i] = out_[1];
        c2I[i] = inn[2];
        c2O[i] = out_[2];
        cAI[i] = inn.Alpha;
        cAO[i] = out_.Alpha;
      }

      var c0ʹ = new GaussianInterpolation(x0, c0I, c0O);
      var c1ʹ = new GaussianInterpolation(x0, c1I, c1O);
      var c2ʹ = new GaussianInterpolation(x0, c2I, c2O);
      var cAʹ = new GaussianInterpolation(x0, cAI, cAO);

      return new IInterpolation[] { c0ʹ, c1ʹ, c2ʹ, cAʹ };
    }

    public int GripCount
    {
      get { return _grips.Length; }
    }

    /// <summary>
    /// Indexes follow the sorted order, not the order in which grips were supplied. An out-of-range
    /// index throws from the array access.
    /// </summary>
    public GradientGrip this[int index]
    {
      get { return _grips[index]; }
    }

    /// <summary>
    /// Linear search that returns the first grip with a matching Id, or null when there is none.
    /// </summary>
    public GradientGrip this[Guid id]
    {
      get
      {
        foreach (var grip in _grips)
          if (grip.Id == id)
            return grip;
        return null;
      }
    }

    public GradientGrip[] ToGripArray()
    {
      return _grips.Duplicate();
    }

    public Space Space { get; }
    public Progression Progression { get; }

    /// <summary>
    /// Runs from the first to the last sorted grip. A single grip gives a range that starts and
    /// ends at the same value.
    /// </summary>
    public override (double, double) Domain
    {
      get { return (_grips[0].Parameter, _grips.Last().Parameter); }
    }

    /// <summary>
    /// Uses the preset name when StandardGradients recognises this gradient. Otherwise it writes
    /// space and type only when they differ from Rgb and Linear, which are the parse defaults,
    /// followed by parameter:colour pairs with up to six decimals. Each grip is written with its
    /// Average colour, so the In/Out split of a discontinuous grip does not survive the text form.
    /// </summary>
    public override string ToString()
    {
      string preset;
      if (StandardGradients.IsPreset(this, out preset))
        return preset;

      var segments = new List<string>(GripCount + 1);
      if (Space != Space.Rgb)
        segments.Add("space:" + Space.ToString().ToLowerInvariant());
      if (Progression != Progression.Linear)
        segments.Add("type:" + Progression.ToString().ToLowerInvariant());
      for (var i = 0; i < GripCount; i++)
        segments.Add(string.Format("{0:0.######}:{1}", _grips[i].Parameter, _grips[i].Average));
      return "gradient{" + string.Join(", ", segments) + "}";
    }

    /// <summary>
    /// Accepts an optional "gradient" prefix followed by a braced list. Items are a bare colour, a
    /// parameter with a colour, or type and space settings, separated by ':' or '='. The method
    /// returns false on any malformed item instead of throwing.
    /// </summary>
    internal static bool TryParseGripGradient(string text, out GripGradient gradient)
    {
      gradient = null;
      text = text.ToLowerInvariant().Trim();
      if (text.StartsWith("gradient"))
        text = text.Substring("gradient".Length);
      if (!text.StartsWith("{") || !text.EndsWith("}")) return false;

      text = text.Substring(1, text.Length - 2);
      var commas = new List<int>();
      var nested = 0;
      var curly = 0;
      var square = 0;
      // Records only commas outside (), [] and {} nesting, so commas inside a colour's own
      // argument list do not split items.
      for (var i = 0; i < text.Length; i++)
      {
        var sub = text[i];
        switch (sub)
        {
          case ',':
            if (nested == 0 && curly == 0 && square == 0) commas.Add(i);
            break;
          case '(':
            nested++;
            break;
          case ')':
            nested--;
            break;
          case '[':
            square++;
            break;
          case ']':
            square--;
            break;
          case '{':
            curly++;
            break;
          case '}':
            curly--;
            break;
        }
      }

      var colon = text.Split(commas, SplitOptions.SegmentsBetweenIndices);

      var type = Progression.Linear;
      var space = Space.Rgb;
      var grips = new List<GradientGrip>();
      foreach (var segment in colon)
      {
        if (string.IsNullOrWhiteSpace(segment)) continue;
        var sides = segment.Split(':', '=').Convert(p => p.Trim());
        // A bare colour gets NaN as a parameter marker, which is filled in after all items are
        // read.
        if (sides.Length == 1)
        {
          Color colour;
          if (ColourConversions.TryParseColour(sides[0], out colour) == default) return false;
          grips.Add(new GradientGrip(double.NaN, colour));
        }
        else if (sides.Length == 2)
        {
          if (sides[0].Equals("type", StringComparison.OrdinalIgnoreCase))
          {
            // An unknown type or space name, or a space gradients cannot hold, rejects the whole text.
            if (!Enum.TryParse(sides[1], true, out type)) return false;
          }
          else if (sides[0].Equals("space", StringComparison.OrdinalIgnoreCase))
          {
            if (!Enum.TryParse(sides[1], true, out space) || space == Space.Cmyk) return false;
          }
          else
          {
            double pos;
            if (!Maths.Parse(sides[0], out pos))
            {
              return false;
            }

            Color colour;
            if (ColourConversions.TryParseColour(sides[1], out colour) == default) return false;
            grips.Add(new GradientGrip(pos, colour));
          }
        }
        else
        {
          // An item with more than one separator (for example "a:b:c") rejects the whole text.
          return false;
        }
      }

      // Text without any grip fails here, because the constructor would throw on an empty array.
      if (grips.Count == 0) return false;

      // assign parameters to all the grips which did not have one
      for (var i = 0; i < grips.Count; i++)
        if (double.IsNaN(grips[i].Parameter))
          grips[i] = grips[i].WithParameter(grips.Count > 1 ? i / (grips.Count - 1d) : 0.0);

      grips.Sort();
      // The constructor sorts again with the stable sort.
      gradient = new GripGradient(type, space, grips.ToArray());

      return true;
    }

    public override GripGradientInteraction Interaction
    {
      // Creates a new interaction object on every access.
      get { return new GripGradientInteraction(this); }
    }

    /// <summary>
    /// Always returns true. Gaussian gradients are evaluated at every parameter. Other progressions
    /// return the first grip's In at or below the first parameter and the last grip's Out at or
    /// above the last one, and evaluate the curves only in between. For a single grip, a parameter
    /// exactly on it yields In, because that test runs first.
    /// </summary>
    public override bool ColourAt(double parameter, out Colour colour)
    {
      if (Progression == Progression.Gaussian)
      {
        colour = Sample(parameter);
        return true;
      }

      var last = _grips.Length - 1;
      if (parameter <= _grips[0].Parameter)
      {
        colour = _grips[0].In.WithSpace(Space);
        return true;
      }
      if (parameter >= _grips[last].Parameter)
      {
        colour = _grips[last].Out.WithSpace(Space);
        return true;
      }
      colour = Sample(parameter);
      return true;
    }

    /// <summary>
    /// Only alpha is clipped to [0, 1] and narrowed to float. The three channel values go to the
    /// Colour constructor as they come out of the curves.
    /// </summary>
    private Colour Sample(double t)
    {
      var a0 = _interpolators[0].Interpolate(t);
      var a1 = _interpolators[1].Interpolate(t);
      var a2 = _interpolators[2].Interpolate(t);
      var aA = _interpolators[3].Interpolate(t);
      return new Colour(Space, a0, a1, a2, 0.0, (float)aA.Clip(0.0, 1.0));
    }

    public override int GetHashCode()
    {
      // The hash is taken from the text form.
      return ToString().GetHashCode();
    }

    public override bool Equals(object obj)
    {
      var grad = obj as GripGradient;
      return grad != null && Equals(grad);
    }

    /// <summary>
    /// Grip parameters count as equal within a NumbersBetween distance of 16, while In and Out
    /// colours must compare equal. Grips are compared pairwise in sorted order.
    /// </summary>
    public bool Equals(GripGradient other)
    {
      if (other == null) return false;
      if (Space != other.Space) return false;
      if (Progression != other.Progression) return false;
      if (GripCount != other.GripCount) return false;

      for (var i = 0; i < _grips.Length; i++)
      {
        var gripA = _grips[i];
        var gripB = other._grips[i];
        if (gripA.Parameter.NumbersBetween(gripB.Parameter) > 16) return false;
        if (!gripA.In.Equals(gripB.In)) return false;
        if (!gripA.Out.Equals(gripB.Out)) return false;
      }

      return true;
    }

    /// <summary>
    /// Maps each grip linearly from the source interval [s0, s1] to the target [t0, t1]. For
    /// example, a source of [0, 1] and a target of [10, 20] move a grip at 0.25 to 12.5. A reversed
    /// target flips the order, and the constructor then re-sorts.
    /// </summary>
    public override Gradient Remap(double s0, double s1, double t0, double t1)
    {
      if (s0.Equals(t0) && s1.Equals(t1)) return this; // early exit for identity remaps

      if (t0.Equals(t1))
      {
        // Upsampling to collapsed/discontinuous range will simply collapse the entire gradient to a single grip:
        var grip = new GradientGrip(t0,
          _grips.First().In,
          _grips.Last().Out);

        return new GripGradient(Progression, Space, grip);
      }

      if (s0.Equals(s1))
      {
        // Downsampling over collapsed/discontinuous range will sample the mid-point of the target range:
        var tx = 0.5 * t0 + 0.5 * t1;
        // The only grip takes the colour this gradient has at the midpoint of the target range.
        var grip = new GradientGrip(tx, ColourAt(tx));

        return new GripGradient(Progression, Space, grip);
      }

      var grips = _grips.Duplicate();
      for (var i = 0; i < grips.Length; i++)
      {
        var t = grips[i].Parameter;
        // s -> [0..1]
        t = (t - s0) / (s1 - s0);
        // [0..1] -> [t0..t1]
        t = t0 + t * (t1 - t0);
        grips[i] = grips[i].WithParameter(t);
      }
      return new GripGradient(Progression, Space, grips);
    }

    public GripGradient WithInterpolation(Progression interpolation)
    {
      // An unchanged progression returns this instance. Otherwise the same grips are passed to a
      // new gradient, which rebuilds the curves.
      return Progression == interpolation ? this : new GripGradient(interpolation, Space, _grips);
    }

    public GripGradient WithSpace(Space space)
    {
      // An unchanged space returns this instance. Otherwise the curves are rebuilt in the new
      // space.
      return Space == space ? this : new GripGradient(Progression, space, _grips);
    }

    /// <summary>
    /// Replaces each discontinuous grip with a single-colour grip at its Average. When no grip is
    /// discontinuous, this instance is returned.
    /// </summary>
    public GripGradient WithContinuousGrips()
    {
      var allContinuous = true;
      for (var i = 0; i < _grips.Length; i++)
      {
        if (!_grips[i].IsContinuous)
        {
          allContinuous = false;
          break;
        }
      }

      if (allContinuous) return this;

      var grips = _grips.Duplicate();
      for (var i = 0; i < grips.Length; i++)
        if (!grips[i].IsContinuous)
          grips[i] = new GradientGrip(grips[i].Parameter, grips[i].Average);

      return new GripGradient(Progression, Space, grips);
    }

    public GripGradient InsertGrip(double parameter)
    {
      // The new grip takes the colour the gradient already has at that parameter.
      Color colour = ColourAt(parameter);

      return InsertGrip(new GradientGrip(parameter, colour));
    }

    public GripGradient InsertGrip(GradientGrip grip)
    {
      if (grip == null) throw new ArgumentNullException("grip");

      // The grip is appended and the constructor's stable sort moves it into place. It ends up
      // after any existing grips with the same parameter.
      return new GripGradient(
        Progression, Space,
        _grips.Insert(GripCount, grip)
      );
    }

    public GripGradient RemoveGrip(int index)
    {
      if (index < 0) throw new IndexOutOfRangeException("Grip index must be larger than or equal to zero");
      if (index >= GripCount) throw new IndexOutOfRangeException("Grip index must be smaller than grip count");
      // The constructor rejects an empty grip array, so the last grip cannot be removed.
      if (GripCount == 1) throw new InvalidOperationException("You cannot remove the only grip from a gradient");

      return new GripGradient(Progression, Space, _grips.RemoveAt(index));
    }

    /// <summary>
    /// The index refers to the sorted position. The new grip may end up at a different index once
    /// the constructor re-sorts.
    /// </summary>
    public GripGradient ReplaceGrip(int index, GradientGrip newGrip)
    {
      if (newGrip == null) throw new ArgumentNullException("newGrip");
      if (index < 0) throw new IndexOutOfRangeException("Grip index must be larger than or equal to zero");
      if (index >= GripCount) throw new IndexOutOfRangeException("Grip index must be smaller than grip count");

      var grips = _grips.Duplicate();
      grips[index] = newGrip;

      return new GripGradient(Progression, Space, grips);
    }

    /// <summary>
    /// Finds the grips on either side of a parameter and leaves a side null when there is no grip
    /// there. Below the first grip, only right is set; at or above the last grip, only left is set.
    /// Otherwise it finds i with p[i] &lt;= t &lt; p[i+1]. For example, grips at 0, 0.5 and 1 with
    /// t = 0.5 give the grips at 0.5 and 1.
    /// </summary>
    public void SurroundingGrips(double parameter, out GradientGrip left, out GradientGrip right)
    {
      left = null;
      right = null;

      if (_grips.Length == 1)
      {
        // Early out for constant colour gradients
        if (parameter < _grips[0].Parameter)
          right = _grips[0];
        else
          left = _grips[0];
        return;
      }

      if (parameter < _grips[0].Parameter) right = _grips[0];
      else if (parameter.Equals(_grips[0].Parameter))
      {
        left = _grips[0];
        right = _grips[1];
      }
      else if (parameter >= _grips.Last().Parameter) left = _grips.Last();
      else
      {
        for (var i = 0; i < GripCount - 1; i++)
        {
          if (parameter < _grips[i].Parameter || parameter >= _grips[i + 1].Parameter)
            continue;

          left = _grips[i];
          right = _grips[i + 1];
          return;
        }

        throw new IndexOutOfRangeException("Ran out of gradient grips to enumerate.");
      }
    }

    /// <summary>
    /// A single grip and the Immediate, Nearest and RGB Linear progressions are painted with
    /// rectangle fills. The remaining progressions go through the base class drawing.
    /// </summary>
    public override void Draw(Graphics graphics, RectangleF rectangle, double parameter0, double parameter1)
    {
      if (_grips.Length == 1)
      {
        DrawSingleGrip(graphics, rectangle, parameter0, parameter1);
        return;
      }

      switch (Progression)
      {
        case Progression.Immediate:
          DrawImmediate(graphics, rectangle, parameter0, parameter1);
          break;
        case Progression.Nearest:
          DrawNearest(graphics, rectangle, parameter0, parameter1);
          break;
        case Progression.Linear:
          if (Space == Space.Rgb)
          {
            // This case is an optimization for the common RGB space case
            DrawLinear(graphics, rectangle, parameter0, parameter1);
          }
          else
          {
            // Any other colour space, we need to fall back to the general bitmap gradient draw
            base.Draw(graphics, rectangle, parameter0, parameter1);
          }
          break;
        case Progression.Smooth:
        case Progression.Cubic:
        case Progression.Cyclic:
        case Progression.Gaussian:
          {
            base.Draw(graphics, rectangle, parameter0, parameter1);
            break;
          }
        default:
          throw new InvalidOperationException("Unrecognized interpolation style: " + Progression.ToString());
      }
    }

    /// <summary>
    /// Paints the whole rectangle with In when the grip is continuous or lies at or beyond t1, and
    /// with Out when it lies at or before t0. Otherwise the rectangle is split at the grip's x
    /// position.
    /// </summary>
    private void DrawSingleGrip(Graphics graphics, RectangleF rectangle, double t0, double t1)
    {
      if (_grips[0].IsContinuous || _grips[0].Parameter >= t1)
      {
        graphics.FillRectangle(_grips[0].In.ToEto(), rectangle);
        return;
      }

      if (_grips[0].Parameter <= t0)
      {
        graphics.FillRectangle(_grips[0].Out.ToEto(), rectangle);
        return;
      }

      // Discontinuous, split into half
      var x = ParameterToRectangle(rectangle, t0, t1, _grips[0].Parameter);
      var left = RectangleF.FromSides(rectangle.Left, rectangle.Top, x, rectangle.Bottom);
      var right = RectangleF.FromSides(x, rectangle.Top, rectangle.Right, rectangle.Bottom);
      graphics.FillRectangle(_grips[0].In.ToEto(), left);
      graphics.FillRectangle(_grips[0].Out.ToEto(), right);
    }

    /// <summary>
    /// Fills before the first grip with its In and after the last grip with its Out. Each span
    /// between grips gets the left grip's Out, matching the step curves.
    /// </summary>
    private void DrawImmediate(Graphics graphics, RectangleF rectangle, double t0, double t1)
    {
      var lastGripIndex = GripCount - 1; // Provide this to avoid re-counting on each iteration
      var t0x = ParameterToRectangle(rectangle, t0, t1, _grips[0].Parameter);
      var t1x = ParameterToRectangle(rectangle, t0, t1, _grips[lastGripIndex].Parameter);

      FillBlock(graphics, rectangle, float.MinValue, t0x, _grips[0].In.ToEto(), _grips[0].In.ToEto());
      FillBlock(graphics, rectangle, t1x, float.MaxValue, _grips[lastGripIndex].Out.ToEto(), _grips[lastGripIndex].Out.ToEto());

      // Subsegments
      for (var i = 0; i < _grips.Length - 1; i++)
      {
        var t2x = ParameterToRectangle(rectangle, t0, t1, _grips[i + 0].Parameter);
        var t3x = ParameterToRectangle(rectangle, t0, t1, _grips[i + 1].Parameter);

        FillBlock(graphics, rectangle, t2x, t3x, _grips[i].Out.ToEto(), _grips[i].Out.ToEto());
      }
    }

    /// <summary>
    /// Gives each grip the span between the midpoints to its neighbours. The first and last spans
    /// reach out to the float extremes, and FillBlock clips them to the rectangle.
    /// </summary>
    private void DrawNearest(Graphics graphics, RectangleF rectangle, double t0, double t1)
    {
      var lastGripIndex = _grips.Length - 1; // Provide this to avoid re-counting on each iteration

      // So, we want to split the [t0,t1] domain into sub-domains around each grip, where the two segments around
      // any grip sums up with the grip parameter and point m, like:
      // t0 [+ - - - m + + + + m + + + + + + + + + m - - - - t1] ... 

      // Also, we want to draw a block from negative to positive infinity and the first and last grip
      // with the first and last colour, respectively
      // (- - - -)m (+ + + + + + + +)
      // ... m (- - - -)m (+ + + + +) m ...

      for (var i = 0; i < _grips.Length; i++)
      {
        var m = ParameterToRectangle(rectangle, t0, t1, _grips[i].Parameter);
        var left = float.MinValue;
        var right = float.MaxValue;

        if (i > 0)
          left = ParameterToRectangle(rectangle, t0, t1, _grips[i - 1].Parameter);
        if (i < lastGripIndex)
          right = ParameterToRectangle(rectangle, t0, t1, _grips[i + 1].Parameter);

        left = 0.5f * (left + m); // left mid-point between this and last grip       
        right = 0.5f * (right + m); // right mid-point between this next grip

        if (_grips[i].IsContinuous)
        {
          FillBlock(graphics, rectangle, left, right, _grips[i].In.ToEto(), _grips[i].In.ToEto());
        }
        else
        {
          FillBlock(graphics, rectangle, left, m, _grips[i].In.ToEto(), _grips[i].In.ToEto());
          FillBlock(graphics, rectangle, m, right, _grips[i].Out.ToEto(), _grips[i].Out.ToEto());
        }
      }
    }

    /// <summary>
    /// Fills the ends with flat colours and each span with a brush from the left grip's Out to the
    /// right grip's In. It then draws a line in each grip's In colour at grip positions strictly
    /// inside the rectangle.
    /// </summary>
    private void DrawLinear(Graphics graphics, RectangleF rectangle, double t0, double t1)
    {
      var lastGripIndex = GripCount - 1; // Provide this to avoid re-counting on each iteration
      var t0x = ParameterToRectangle(rectangle, t0, t1, _grips[0].Parameter);
      var t1x = ParameterToRectangle(rectangle, t0, t1, _grips[lastGripIndex].Parameter);

      FillBlock(graphics, rectangle, float.MinValue, t0x, _grips[0].In.ToEto(), _grips[0].In.ToEto());
      FillBlock(graphics, rectangle, t1x, float.MaxValue, _grips[lastGripIndex].Out.ToEto(), _grips[lastGripIndex].Out.ToEto());

      // Subsegments
      for (var i = 0; i < _grips.Length - 1; i++)
      {
        var t2x = ParameterToRectangle(rectangle, t0, t1, _grips[i + 0].Parameter);
        var t3x = ParameterToRectangle(rectangle, t0, t1, _grips[i + 1].Parameter);

        FillBlock(graphics, rectangle, t2x, t3x, _grips[i].Out.ToEto(), _grips[i + 1].In.ToEto());
      }

      for (var i = 0; i < _grips.Length; i++)
      {
        var offset = ParameterToRectangle(rectangle, t0, t1, _grips[i].Parameter);
        if (offset > rectangle.Left && offset < rectangle.Right)
          graphics.DrawLine(_grips[i].In.ToEto(), offset, rectangle.Top, offset, rectangle.Bottom);
      }
    }

    /// <summary>
    /// Maps t0 to the rectangle's X and t1 to its right edge. For example, X = 10, Width = 100, t0
    /// = 0 and t1 = 2 send t = 0.5 to 35.
    /// </summary>
    private static float ParameterToRectangle(RectangleF rec, double t0, double t1, double t)
    {
      t = (t - t0) / (t1 - t0);
      t = rec.X + t * rec.Width;
      return (float)t;
    }

    /// <summary>
    /// Skips blocks entirely outside the frame, clamps the rest to the frame and widens them by eps
    /// on each side. A gradient brush keeps the unclamped x0 and x1, so a clipped span still shows
    /// the colours of its full length.
    /// </summary>
    private static void FillBlock(Graphics graphics, RectangleF frame, float x0, float x1, Color c0, Color c1)
    {
      if (x1 <= frame.Left) return;
      if (x0 >= frame.Right) return;

      // Any exact borders (one pixel separation) makes for an ugly edge, so just have a small overlap: 
      var eps = 0.4f / graphics.ScaleFactor();

      // Placing this afterwards means we are also not drawing anything with a negative size.
      var block = RectangleF.FromSides(Math.Max(x0, frame.Left) - eps, frame.Top, Math.Min(x1, frame.Right) + eps, frame.Bottom);
      if (block.Width <= 0.0f) return;

      if (c0.Equals(c1))
      {
        graphics.FillRectangle(c0, block);
        return;
      }

      var from = new PointF(x0, frame.Y);
      var to = new PointF(x1, frame.Y);
      using (var brush = new LinearGradientBrush(c0, c1, from, to))
        graphics.FillRectangle(brush, block);
    }

    /// <summary>
    /// Store and the reader constructor must use the same keys; the Progression value is stored
    /// under "Interpolation".
    /// </summary>
    public override void Store(IWriter writer)
    {
      writer.Integer32("Space", (int)Space);
      writer.Integer32("Interpolation", (int)Progression);
      writer.StorableArray("Grips", _grips);
    }

    /// <summary>
    /// Reads the fields in the order Store writes them, then sorts and builds the curves as the
    /// main constructor does. The null, empty and CMYK checks of the main constructor are not
    /// repeated here.
    /// </summary>
    public GripGradient(IReader reader)
    {
      Space = (Space)reader.Integer32("Space");
      Progression = (Progression)reader.Integer32("Interpolation");
      _grips = reader.StorableArray<GradientGrip>("Grips");
      StableSortGrips(_grips);
      _interpolators = CreateCurves(Progression, Space, _grips);
    }
  }
}
