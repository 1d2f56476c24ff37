using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Circles;

/// <summary>
/// Implements the "Osculating Circle" component. This component creates a circle
/// centered on the center of curvature for a given locus.
/// <br/>N.B.: When curvature magnitudes are small this algorithm may perform unpredictably.
/// </summary>
[Author("ExampleAuthor")]
[IoId("00000000-bf59-4c1a-a01a-59c4b6788c39")]
public sealed class OsculatingCircle : Component
{
  /// <summary>
  /// Build a component that will evaluate the radius or center of an osculating circle at curve locus.
  /// </summary>
  public OsculatingCircle()
    : base(new Nomen("Osculating Circle",
      "Create an osculating circle at a curve locus.",
      "Curve", "Conic", 10))
  {
  }

  /// <summary>
  /// Read a component instance from a stream.
  /// </summary>
  /// <param name="reader">Reader.</param>
  public OsculatingCircle(IReader reader) : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddCurve("Base Curve", "Cr", "Base curve.").Set(NurbsCurve.Create(
      false, 3, new[] { new Point3d(0.0, 0.0, 0.0), new Point3d(1.0, 0.0, 0.0), new Point3d(0.0, 1.0, 0.0), new Point3d(1.0, 1.0, 0.0) }));
    inputs.AddCurveLocus("Curve Locus", "Cl", "Locus on base curve.").Set(CurveLocus.FromRatio(0.75));
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCircle("Circle", "Ci", "Osculating circle.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetItemWithCurveAssistant(0, out var curve, out var assistant);
    access.GetItem<CurveLocus>(1, out var locus);

    try
    {
      var circle = Resolve(curve, assistant, locus);
      access.SetItem(0, circle);
    }
    catch (Exception ex)
    {
      access.AddError("Osculating failure.", ex.Message);
    }
  }

  internal static Circle Resolve(object curve, ICurveAssistant assistant, CurveLocus locus)
  {
    // The locus may be given as a ratio or other form, so it must resolve to a real curve
    // parameter before anything is evaluated; failure is thrown and reported as a component error.
    if (!locus.ResolveToParameter(curve, assistant, out var t))
    {
      throw new MessageException("Locus Failure", "Curve locus could not be resolved to a valid parameter.");
    }

    var p = assistant.EvaluatePosition(curve, t);
    var tan = assistant.EvaluateTangent(curve, t, CurveEvaluationSide.Default);
    var crv = assistant.EvaluateCurvature(curve, t, CurveEvaluationSide.Default);
    return Resolve(p, tan, crv);
  }

  /// <summary>
  /// Convenience overload for plain curves, skipping locus resolution.
  /// </summary>
  internal static Circle Resolve(Curve curve, double t) => Resolve(curve.PointAt(t), curve.TangentAt(t), curve.CurvatureAt(t));

  internal static Circle Resolve(Point3d p, Vector3d t, Vector3d c)
  {
    // A zero or invalid curvature vector means a straight stretch, whose osculating circle would
    // have infinite radius.
    if (!c.IsValid || c.IsZero)
    {
      throw new MessageException("Infinite Curvature", "Curve is linear at the given locus.");
    }

    // Radius is the reciprocal of curvature magnitude, e.g. curvature length 0.25 gives radius 4.
    var l = 1.0 / c.Length;
    // The curvature vector is rescaled to length equal to the radius so that p + c lands on the
    // centre of curvature.
    c.Unitize();
    c *= l;
    // The plane x-axis follows the tangent and its y-axis points towards the centre; the origin is
    // then moved from the curve point to the centre.
    var plane = new Plane(p, t, c) { Origin = p + c };
    return new(plane, l);
  }
}
