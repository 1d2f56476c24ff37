/*
 * Builds a Brep from up to four optional edge curves. Process converts the four inputs to Rhino
 * curves, drops those that are missing or not convertible, and acts on how many remain. None is an
 * error, and one closed curve becomes a patch at the tolerance taken from access. Two or more go
 * to an edge surface whose kinked faces are then split. The IPinCushion member declares the
 * absolute tolerance pin.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
namespace SurfaceComponents.Freeform;

[Author("ObleDor")]
[IoId("00000000-f4a2-457b-bc35-81f917eda281")]
public sealed class SurfaceFromEdges : Component, IPinCushion
{
  public SurfaceFromEdges()
    : base(new Nomen("Surface From Edges", "Create a surface from one up to four edge curves.", "Surface", "Freeform", 1, Rank.Vital))
  {
  }

  public SurfaceFromEdges(IReader reader)
    : base(reader)
  {
  }

  /// <summary>
  /// The two default arcs share the endpoints (0,0,0) and (1,0,0) and bulge in opposite directions,
  /// so the defaults alone produce a surface between them.
  /// </summary>
  protected override void AddInputs(InputAdder inputs)
  {
    ((Parameter)inputs.AddCurve("First Edge", "E1", "First edge of surface.", Access.Item, Requirement.MayBeMissing)).Set(new object[] { new Arc(new Point3d(0.0, 0.0, 0.0), new Point3d(0.5, 0.2, 0.0), new Point3d(1.0, 0.0, 0.0)) });
    ((Parameter)inputs.AddCurve("Second Edge", "E2", "Second edge of surface.", Access.Item, Requirement.MayBeMissing)).Set(new object[] { new Arc(new Point3d(0.0, 0.0, 0.0), new Point3d(0.5, -0.6, 0.0), new Point3d(1.0, 0.0, 0.0)) });
    // The third and fourth edges have no default and are usually empty.
    inputs.AddCurve("Third Edge", "E3", "Third edge of surface.", Access.Item, Requirement.MayBeMissing);
    inputs.AddCurve("Fourth Edge", "E4", "Fourth edge of surface.", Access.Item, Requirement.MayBeMissing);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddSurface("Surface", "Sf", "Surface with specified edges.", Access.Item);
  }

  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
    }
  }

  protected override void Process(IDataAccess access)
  {
    // Values are read as object so that any curve-like value reaches CurveBroker for conversion.
    access.GetItem<object>(0, out var edge1);
    access.GetItem<object>(1, out var edge2);
    access.GetItem<object>(2, out var edge3);
    access.GetItem<object>(3, out var edge4);
    // After the nulls are removed, array positions no longer match input positions; E1 and E3
    // alone become curves[0] and curves[1].
    Curve[] curves = CurveBroker.ToRhinoCurves(new object[]
    {
      edge1,
      edge2,
      edge3,
      edge4
    }).ToArray<Curve>().RemoveAll(x => x == null);
    switch (curves.Length)
    {
      case 0:
        access.AddError("None of the inputs contain a valid curve.", "At least a single curve is required to create a surface from edges.");
        break;
      case 1:
        // A single open curve cannot bound a region, so only closed curves go to CreatePatch.
        if (!curves[0].IsClosed)
        {
          access.AddError("Singular open edge.", "A surface cannot be created from a single, open edge curve.");
          break;
        }
        access.GetTolerance(out double tolerance);
        // The curve's span count is used for both patch span directions.
        Brep patch = Brep.CreatePatch(curves, curves[0].SpanCount, curves[0].SpanCount, tolerance);
        access.SetItem(0, patch);
        break;
      default:
        // CreateEdgeSurface signals failure by returning null, which is handled below.
        Brep edgeSurface = Brep.CreateEdgeSurface(curves);
        if (edgeSurface == null)
        {
          access.AddError("Edge surface failed.", "A surface could not be created from the supplied edge curves.");
          break;
        }
        // Splitting at kinks leaves the edge-surface Brep with smooth faces.
        edgeSurface.Faces.SplitKinkyFaces();
        access.SetItem(0, edgeSurface);
        break;
    }
  }
}
