/*
 * Joins a sequence of guide curves into one PolyCurve, inserting a blend between each curve's end
 * and the next curve's start and, optionally, from the last back to the first. Process converts
 * each non-null item to a Rhino curve, skipping unconvertible ones with a warning, and appends
 * curves and blends in order; the second output lists one entry per gap, null where the ends
 * already met. Tolerance is read through GetTolerance, and the component advertises the absolute
 * tolerance pin.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using static Grasshopper2.Prose;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Freeform;

[IoId("00000000-1d51-4fc7-93b2-a1877f144aa1")]
[Author("ObleDor")]
public sealed class ConnectCurves : Component, IPinCushion
{
  public ConnectCurves()
    : base
    (
      new Nomen
      (
        "Connect Curves",
        "Create blend curves connecting a sequence of guide curves.",
        "Curve", "Freeform",
        3, Rank.Vital
      )
    )
  {
  }

  public ConnectCurves(IReader reader)
    : base(reader)
  {
  }

  protected override void
  AddInputs(InputAdder inputs)
  {
    // The four default lines leave three gaps, the last a unit jump in z from (3,0,0) to (3,0,1),
    // so three blends are made, four when closing.
    inputs.AddCurve("Curves", "Cr", "Sequence of guide curves to connect.", Access.Twig, Requirement.MustExist)
          .Set(
            new Line(new Point3d(0, 0, 0), new Point3d(0, 1, 0)),
            new Line(new Point3d(1, 2, 0), new Point3d(2, 2, 0)),
            new Line(new Point3d(3, 1, 0), new Point3d(3, 0, 0)),
            new Line(new Point3d(3, 0, 1), new Point3d(3, 1, 1))
          );
    inputs.AddBoolean("Close", "Cl", "Add a closing segment between the end of the last and the start of the first guide curve.", ("Close", "Connect the last and first segment."), ("Open", "Do not connect the last and first segments."), Access.Item, Requirement.MustExist)
          .Set(false);
    // The same bulge goes to both ends of every blend.
    inputs.AddNumber
    (
      "Bulge", "Bl", "Bulging factor for tangent and curvature continuous blends.",
      new UiNumber(2, 1m, 0m, 10m),
      Access.Item, Requirement.MustExist
    );
    inputs.AddEnum<CurveContinuity>("Continuity", "Bc", "Blend continuity.", CurveContinuity.Curvature, Access.Item, Requirement.MustExist);
  }

  protected override void
  AddOutputs(OutputAdder outputs)
  {
    outputs.AddCurve("Curve", "Cr", "Complete curve with all joined guide curves and blend curves.", Access.Item);
    outputs.AddCurve("Blend Curves", "Bl", "Individual blend curves.", Access.Twig);
  }

  IEnumerable<Guid>
  IPinCushion.SupportedPins { get { yield return AbsoluteTolerancePin.Id; } }

  protected override void Process(IDataAccess access)
  {
    access.GetITwig(0, out ITwig curves);
    access.GetItem(1, out bool doClose);
    // Declared here so AddBlend can capture it; GetTolerance assigns it before any blend is added,
    // which the compiler requires of captured locals at each call.
    double tolerance;
    access.GetItem(2, out double bulge);
    access.GetItem(3, out BlendContinuity continuity);

    var joined = new PolyCurve();
    var blends = new List<object?>();

    void AddBlend(Curve curveA, Curve curveB)
    {
      // Gaps under a tenth of the tolerance get a null entry, keeping the blend list aligned with
      // the gaps between curves.
      if (curveA.PointAtEnd.DistanceTo(curveB.PointAtStart) < 0.1 * tolerance)
      {
        // No need to connect if the ends already lie close together.
        blends.Add(null);
        return;
      }

      var blend = BlendCurveMaths.CreateBlend(curveA, curveB, continuity, bulge, bulge)!;
      blends.Add(blend);
      joined.Append(blend);
    }

    Curve? firstCurve = null;
    Curve? lastCurve = null;

    access.GetTolerance(out tolerance);
    foreach (var ghType in curves.NonNullItems)
    {
      var assistant = TypeAssistantServer.FindCurveAssistant(ghType!);
      if (assistant is null)
        continue;

      // A direct Rhino curve is preferred; NURBS conversion is the fallback.
      var curve = assistant.ConvertToRhinoCurve(ghType) ?? assistant.ConvertToNurbsCurve(ghType);
      if (curve is null)
      {
        var typeName = Naming.Format(ghType.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower);
        access.AddWarning("Invalid curve data.", $"Data of type {typeName} could not be converted to a valid Rhino curve.");
        continue;
      }

      // Only the first converted curve is kept for closing.
      firstCurve ??= curve;

      if (lastCurve is not null)
      {
        // Add the blend curve to connect the two curves.
        AddBlend(lastCurve, curve);
      }

      joined.Append(curve);
      lastCurve = curve;
    }

    // With a single convertible curve, closing blends its own end back to its start.
    if (doClose && firstCurve is not null)
    {
      // Close the curve by connecting the last back to the first.
      AddBlend(lastCurve!, firstCurve);
    }

    access.SetItem(0, joined);
    access.SetTwig(1, blends.ToArray());
  }
}
