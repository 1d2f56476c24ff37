using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Grasshopper2.Expressions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using Rhino.Collections;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields
{
  /// <summary>
  /// Base class for all fields. 
  /// The <see cref="Field"/> class defines a mapping from three-dimensional geometry to scalar or vector space.
  /// </summary>
  /// <remarks>Implementations of this class are responsible for implementing <see cref="ScalarAt(Point3d)"/> or <see cref="VectorAt(Point3d)"/>, and should check <see cref="Type"/> to ensure only one function is being implemented.</remarks>
  public abstract class Field : IStorable
  {
    /// <summary>
    /// Angles below this floor are raised to it, so a zero, negative or NaN maximum angle still
    /// gives the adaptive trace a usable limit.
    /// </summary>
    private const double MinimumTraceAngle = 1.7e-4;
    /// <summary>
    /// The step is scaled to 90% of the size that would exactly hit the maximum angle, so the next
    /// attempt tends to land inside the limit.
    /// </summary>
    private const double TraceSafety = 0.9;
    /// <summary>
    /// Growth and shrink limits bound how far one step can change the step size. For example, an
    /// angle of zero gives a factor of 4, and an angle of 20 times the maximum gives 0.9/20 =
    /// 0.045, which is raised to 0.1.
    /// </summary>
    private const double TraceGrowthLimit = 4.0;
    private const double TraceShrinkLimit = 0.1;
    /// <summary>
    /// The adaptive trace stops after this many rejected attempts in a row at the same point.
    /// </summary>
    private const int MaximumTraceRejections = 50;
    /// <summary>
    /// A step shorter than this fraction of the total arc length counts as a stall. For example,
    /// after 1000 units travelled, a step under 1e-6 ends the trace.
    /// </summary>
    private const double TraceStallRatio = 1e-9;
    /// <summary>
    /// Caps how many points the adaptive trace yields, so an orbit that never settles still ends.
    /// </summary>
    private const int MaximumTraceSteps = 1000000;
    private const double OneOverSix = 1.0 / 6.0;
    private const double TwoOverThree = 2.0 / 3.0;
    #region constructors/destructors

    public abstract void Store(IWriter writer);

    public abstract FieldType Type { get; }

    /// <summary>
    /// Get the name of the field.
    /// </summary>
    public abstract string Name { get; }
    #endregion

    #region methods

    /// <summary>
    /// Resolve the effective field value at the given position in space / time.
    /// </summary>
    /// <param name="point">Position / time to evaluate.</param>
    /// <returns>Trivariate field value.</returns>
    public abstract double ScalarAt(Point3d point);

    /// <summary>
    /// Resolve the effective field value at the given position in space / time.
    /// </summary>
    /// <param name="point">Position / time to evaluate.</param>
    /// <returns>Trivariate field value.</returns>
    public abstract Vector3d VectorAt(Point3d point);
    #endregion

    #region operators

    /// <summary>
    /// These implicit conversions let numbers and vectors be used directly as constant fields in
    /// the arithmetic operators below.
    /// </summary>
    public static implicit operator Field(int constant) => new ConstantScalarField(constant);
    public static implicit operator Field(BigInteger constant) => new ConstantScalarField((double)constant);
    public static implicit operator Field(double constant) => new ConstantScalarField(constant);
    public static implicit operator Field(Vector3d constant) => new ConstantVectorField(constant);
    public static Field operator +(Field a, Field b)
    {
      // Constant folding
      if (a is ConstantScalarField w0 && b is ConstantScalarField w1)
        return new ConstantScalarField(w0.ScalarAt(Point3d.Origin) + w1.ScalarAt(Point3d.Origin));
      if (a is ConstantVectorField v0 && b is ConstantVectorField v1)
        return new ConstantVectorField(v0.VectorAt(Point3d.Origin) + v1.VectorAt(Point3d.Origin));

      // Mixed or non-constant operands are kept as a lazy node that is evaluated point by point.
      return new AdditionField(a, b);
    }

    public static Field operator -(Field a, Field b)
    {
      // Constant folding
      if (a is ConstantScalarField w0 && b is ConstantScalarField w1)
        return new ConstantScalarField(w0.ScalarAt(Point3d.Origin) - w1.ScalarAt(Point3d.Origin));
      if (a is ConstantVectorField v0 && b is ConstantVectorField v1)
        return new ConstantVectorField(v0.VectorAt(Point3d.Origin) - v1.VectorAt(Point3d.Origin));

      return new SubtractionField(a, b);
    }

    public static Field operator *(Field a, Field b)
    {
      // Constant folding
      if (a is ConstantScalarField w0 && b is ConstantScalarField w1)
        return new ConstantScalarField(w0.ScalarAt(Point3d.Origin) * w1.ScalarAt(Point3d.Origin));
      // Scaling a constant vector by a constant scalar folds in either order. A vector times a
      // vector stays a MultiplicationField.
      if (a is ConstantScalarField x0 && b is ConstantVectorField v0)
        return new ConstantVectorField(x0.ScalarAt(Point3d.Origin) * v0.VectorAt(Point3d.Origin));
      if (a is ConstantVectorField v1 && b is ConstantScalarField x1)
        return new ConstantVectorField(v1.VectorAt(Point3d.Origin) * x1.ScalarAt(Point3d.Origin));

      return new MultiplicationField(a, b);
    }

    public static Field operator /(Field a, Field b)
    {
      // Constant folding
      if (a is ConstantScalarField w0 && b is ConstantScalarField w1)
        return new ConstantScalarField(w0.ScalarAt(Point3d.Origin) / w1.ScalarAt(Point3d.Origin));

      return new DivisionField(a, b);
    }
    #endregion

    #region serialization

    #region formatting

    /// <summary>
    /// Default simple formatting.
    /// </summary>
    protected string FormatLabel => Name.Replace(" ", string.Empty);

    /// <summary>
    /// Format this field as text.
    /// </summary>
    public virtual string Format() => FormatLabel;

    public virtual Result<Field> TryModify(string text)
    {
      return Result<Field>.Fail(this.Name + " fields cannot be created from or modified via text.", text, 0, int.MaxValue);
    }

    /// <summary>
    /// Returns the argument fragments of text. Brackets are taken only when they close at the end
    /// and are preceded by nothing but words; otherwise the field name is stripped from the front.
    /// </summary>
    protected Fragments ModifierArguments(string text)
    {
      var fragments = Fragments.Create(text, Fragmentation.Default).Reduced.InnerContent;
      var view = fragments.Body;
      if (view.Length == 0)
        return fragments;

      // if the last fragment is a closing bracket, then the arguments are 
      // enclosed by some brackets (could be multiple)
      if (view.Length >= 2 && view[view.Length - 1] is BracketFragment candidate && !candidate.IsOpening && candidate.Partner is var partner)
      {
        // but in any case we need to make sure that those brackets are not first
        // preceded by the field name (so that it isn't considered part of the
        // arguments)
        for (int i = 0; i < view.Length; i++)
        {
          // Only word fragments may come before the matching opening bracket. Anything else means
          // the brackets are not the argument list.
          if (view[i] == partner)
            return partner.Interior;

          if (!(view[i] is WordFragment))
            break;
        }
      }

      return StripName(fragments);
    }

    /// <summary>
    /// Strips a leading field name, written either joined as in FormatLabel or as separate words,
    /// case-insensitively. If it does not match, the view is returned unchanged.
    /// </summary>
    private Fragments StripName(Fragments view)
    {
      var a = view.Body;
      // This reads a[0] without a length check, so callers must pass a non-empty view.
      if (!(a[0] is WordFragment f))
        return view;

      // simple heuristic just check that the first fragment is the name
      if (f.Is(FormatLabel, System.StringComparison.InvariantCultureIgnoreCase))
        return view.After(a[0]); // remove the start word

      // otherwise try to split it up, otherwise bail
      var names = Name.Split(' ');
      if (a.Length < names.Length)
        return view;

      // check consecutive
      for (int i = 0; i < names.Length; i++)
      {
        if (!(a[i] is WordFragment w) || !w.Is(names[i], StringComparison.InvariantCultureIgnoreCase))
          return view;
      }

      return view.After(a[names.Length - 1]);
    }

    #endregion
    #endregion

    #region tracing
    /// <summary>
    /// Follow this field, starting at the specified point.
    /// </summary>
    /// <param name="start">Start position</param>
    public Polyline Trace(Point3d start, double accuracy, double targetLength, DifferentialSolver solver)
    {
      // The polyline always contains start, even if no step is taken.
      var polyline = new Polyline { start };

      var from = start;
      foreach (var to in Trace(start, accuracy, solver))
      {
        var length = from.DistanceTo(to);
        // The last segment is cut short so that the total length equals targetLength exactly. For
        // example, with 2 units left and a step of 5, the final point is 40% of the way along that
        // step.
        if (length > targetLength)
        {
          var delta = targetLength * (to - from) / length;
          polyline.Add(from + delta);
          break;
        }
        else if (length < 1e-8)
        {
          // A near-zero step means the trace has converged. Without this check the infinite
          // sequence would never reach targetLength.
          break;
        }

        from = to;
        targetLength -= length;
        polyline.Add(to);
      }

      return polyline;
    }

    /// <summary>
    /// Follow this field, starting at the specified point.
    /// </summary>
    /// <param name="start">Start position</param>
    /// <param name="stepSize">Step size</param>
    /// <param name="solver">Differential solver to use</param>
    public IEnumerable<Point3d> Trace(Point3d start, double stepSize, DifferentialSolver solver)
    {
      var point = start;

      // See https://w.wiki/3j$4 for a summary of the following algorithms.
      switch (solver)
      {
        case DifferentialSolver.Euler:

          while (true)
          {
            point += TraceEuler(point, stepSize);
            yield return point;
          }

        case DifferentialSolver.RungeKutta2:

          while (true)
          {
            point += TraceRungeKutta2(point, stepSize);
            yield return point;
          }

        case DifferentialSolver.RungeKutta3:

          while (true)
          {
            point += TraceRungeKutta3(point, stepSize);
            yield return point;
          }

        case DifferentialSolver.RungeKutta4:

          while (true)
          {
            point += TraceRungeKutta4(point, stepSize);
            yield return point;
          }

        default:

          throw new ArgumentException("Unrecognised differential solver: " + solver);
      }
    }

    /// <summary>
    /// Follow this field, stopping at each point where the travelling direction has 
    /// turned through the maximum angle. The step size is adapted continually so that 
    /// the difference in direction between successive points stays within the maximum angle, spreading points out in low-curvature regions and packing them closer in high curvature. 
    /// </summary>
    /// <param name="start">Start position</param>
    /// <param name="maximumAngle">Maximum difference in the travelling direction between successive points.</param>
    /// <param name="solver">Differential solver to use</param>
    public IEnumerable<Point3d> Trace(Point3d start, Angle maximumAngle, DifferentialSolver solver)
    {
      var point = start;

      var stepSize = 1.0;

      var maximumRadians = maximumAngle.Radians;
      // Written as a negated comparison so that NaN is also caught.
      if (!(maximumRadians > MinimumTraceAngle))
        maximumRadians = MinimumTraceAngle;

      // Arc length travelled so far. It's used below to recognise stalls: a
      // step that barely moves, while the angle is still too large, only means
      // that the step size has shrunk to nothing, which happens once the
      // differential equation has converged around a stable point. 
      var travelled = 0.0;
      var rejections = 0;
      var emitted = 0;

      // The solver switch has no default case, so an unrecognised solver gives a zero movement and
      // ends the trace on the first iteration.
      while (emitted < MaximumTraceSteps)
      {
        var movement = Vector3d.Zero;
        switch (solver)
        {
          case DifferentialSolver.Euler:
            movement = TraceEuler(point, stepSize);
            break;

          case DifferentialSolver.RungeKutta2:
            movement = TraceRungeKutta2(point, stepSize);
            break;

          case DifferentialSolver.RungeKutta3:
            movement = TraceRungeKutta3(point, stepSize);
            break;

          case DifferentialSolver.RungeKutta4:
            movement = TraceRungeKutta4(point, stepSize);
            break;
        }

        // No travel at all means that this point is stable for this differential
        // equation, so bail out without consuming all system resources. The same
        // applies to values such as non-numeric vectors (e.g. can occur when
        // stepping onto a pole).
        if (movement.IsZero || !movement.IsValid)
          break;

        // Compare the directions of the field, not the movement directly, so that
        // the comparison remains meaningful even when the step size has shrunk
        // towards zero.
        var from = VectorAt(point);
        var to = VectorAt(point + movement);
        if (from.IsZero || to.IsZero || !from.IsValid || !to.IsValid)
          break;

        var angle = Vector3d.VectorAngle(from, to);
        // The step size is adjusted before the accept/reject decision, so a rejected step is
        // retried at the reduced size and an accepted one proceeds at the grown size.
        var factor = angle > 0.0 ? TraceSafety * maximumRadians / angle : TraceGrowthLimit;
        factor = factor > TraceGrowthLimit ? TraceGrowthLimit : factor;
        factor = factor < TraceShrinkLimit ? TraceShrinkLimit : factor;
        stepSize *= factor;

        // The angle between successive points is too large, so reject the step
        // entirely and retry it with a smaller step size. 
        if (angle > maximumRadians)
        {
          // The rejection count resets on every accepted step, so this limit only applies to
          // consecutive failures at one point.
          if (++rejections > MaximumTraceRejections)
            break;

          continue;
        }

        rejections = 0;

        var next = point + movement;
        var stepLength = movement.Length;

        // An equation which cannot make any more progress, either because the
        // point has stopped moving, or because the step has become indistinguishable
        // from the size of the travelled geometry. Either way no further points
        // could be produced, so bail out rather than hang around forever.
        if (next == point || (travelled > 0.0 && stepLength < travelled * TraceStallRatio))
          break;

        travelled += stepLength;

        point = next;
        emitted++;
        yield return point;
      }
    }

    /// <summary>
    /// Each solver returns the displacement for one step of size d along the field, not the new
    /// point.
    /// </summary>
    private Vector3d TraceEuler(Point3d p, double d)
    {
      return d * VectorAt(p);
    }

    private Vector3d TraceRungeKutta2(Point3d p, double d)
    {
      var k1 = d * VectorAt(p);
      var k2 = d * VectorAt(p + k1);
      return (0.5 * k1) + (0.5 * k2);
    }

    private Vector3d TraceRungeKutta3(Point3d p, double d)
    {
      var k1 = d * VectorAt(p);
      var k2 = d * VectorAt(p + 0.5 * k1);
      var k3 = d * VectorAt(p - k1 + 2 * k2);
      // These are Kutta's third-order weights: 1/6, 2/3 and 1/6.
      return (OneOverSix * k1) + (TwoOverThree * k2) + (OneOverSix * k3);
    }

    private Vector3d TraceRungeKutta4(Point3d p, double d)
    {
      var k1 = d * VectorAt(p);
      var k2 = d * VectorAt(p + 0.5 * k1);
      var k3 = d * VectorAt(p + 0.5 * k2);
      var k4 = d * VectorAt(p + k3);
      // These are the classic fourth-order weights: 1, 2, 2 and 1, divided by 6.
      return OneOverSix * (k1 + 2 * k2 + 2 * k3 + k4);
    }
    #endregion

    
  }
}
