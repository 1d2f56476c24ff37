/*
 * Classifies how a closed planar curve A relates to a second shape B as disjoint, A inside B, B
 * inside A, or intersecting. The result is written as an integer code plus two booleans. Curve A
 * fixes the test plane. B becomes a list of curves: it is used directly if it converts to a curve,
 * otherwise a mesh or surface is sliced with A's plane, while a point is projected onto that plane
 * and answered alone by A's containment test. Each B curve is then compared with A; any crossing
 * ends the loop at once, and the remaining flags are merged into one answer.
 */
using Grasshopper;
using Grasshopper.Components;
using Grasshopper.Data;
using Grasshopper.Elements;
using Grasshopper.Extensions;
using Grasshopper.Graphs;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.Types;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IntersectComponents.Region
{
  [IoId("00000000-8750-4c72-86dc-1792acc8e2b6")]
  public sealed class CurveRelation : ComponentWithPins
  {
    public CurveRelation() : base(new Nomen(
        "Curve Relation",
        "Test the spatial relationship between two curves.",
        "Intersect",
        "Relation",
        2,
        Rank.Low
    ))
    { }
    public CurveRelation(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve(
          "First Curve",
          "Ca",
          "First curve for relation test."
      ).Set(new Rhino.Geometry.Circle(Rhino.Geometry.Plane.WorldXY, 2.0));
      // If the surface path slices the default unit sphere, the cut through A's world XY plane is
      // a unit circle inside A's radius 2 circle, which gives relation 2.
      inputs.AddGeneric(
          "Second Curve",
          "Cb",
          "Second curve or surface for relation test. If a mesh or surface is provided, the intersection of this shape with the first curve plane is used."
      ).Set(new Rhino.Geometry.Sphere(Rhino.Geometry.Point3d.Origin, 1.0));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      var intOutput = outputs.AddInteger(
          "Relation",
          "Rel",
          "Containment relationship state."
      );
      // These preset values match the integer codes that Process writes.
      intOutput.Presets.Add("Disjoint", 0);
      intOutput.Presets.Add("A inside B", 1);
      intOutput.Presets.Add("B inside A", 2);
      intOutput.Presets.Add("Intersecting", 3);

      outputs.AddBoolean(
          "A Inside B",
          "BAB",
          "True if A is fully inside B."
      );
      outputs.AddBoolean(
          "B Inside A",
          "ABA",
          "True if B is fully inside A."
      );
    }

    public override IEnumerable<Guid> SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {
      // Input data
      access.GetItem(0, out object shapeA);
      access.GetItem(1, out object shapeB);

      access.GetTolerance(out double tolerance);

      // Helper data
      var curveA = CurveBroker.ToRhinoCurve(shapeA);

      if (curveA is null)
      {
        access.AddError("Invalid Input", "First input could not be converted into a curve.");
        return;
      }

      curveA = curveA.MakeClosedViaLine();

      if (curveA is null)
      {
        access.AddError("Invalid Curve", "First curve must be closed or closable.");
        return;
      }

      // A's plane drives everything that follows: point projection, mesh and surface slicing, and
      // every containment test.
      if (!curveA.TryGetPlane(out Plane plane))
      {
        access.AddError("Invalid Curve", "First curve plane cannot be determined.");
        return;
      }

      var curvesB = new List<Curve>();
      // B is tried as a curve first, and points, meshes and surfaces are considered only when that
      // conversion fails.
      var curveB  = CurveBroker.ToRhinoCurve(shapeB);

      if (curveB != null)
      {
        curvesB.Add(curveB);
      }
      else
      {
        if (shapeB is Point3d point)
        {
          // The point is dropped onto A's plane first, so its height off the plane does not change
          // the result.
          point = plane.ClosestPoint(point);

          switch (curveA.Contains(point, plane, tolerance))
          {
            default: return;

            case PointContainment.Inside:
              access.SetItem(0, 1);
              access.SetItem(1, true);
              access.SetItem(2, false);
              return;

            // An unresolved test is written as disjoint rather than raised as an error.
            case PointContainment.Unset:
            case PointContainment.Outside:
              access.SetItem(0, 0);
              access.SetItem(1, false);
              access.SetItem(2, false);
              return;

            // A point on A's boundary within tolerance counts as intersecting, which is code 3.
            case PointContainment.Coincident:
              access.SetItem(0, 3);
              access.SetItem(1, false);
              access.SetItem(2, false);
              return;
          }
        }

        if (shapeB is Mesh mesh)
        {
          var section = Intersection.MeshPlane(mesh, plane);

          // A mesh that misses the plane yields no section, and it is reported as disjoint with a
          // warning instead of an error.
          if (section.IsNullOrEmpty())
          {
            access.AddWarning("Non-crossing Input", "The mesh in the second parameter does not intersect the curve plane.");

            access.SetItem(0, 0);
            access.SetItem(1, false);
            access.SetItem(2, false);
            return;
          }

          foreach (var line in section)
          {
            if (line is null) continue;

            // Each section polyline becomes a separate B curve, so one mesh can contribute several
            // curves.
            curvesB.Add(new PolylineCurve(line));
          }
        }
        else
        {
          // Anything that is not a curve, point or mesh needs a surface assistant; without one it
          // is reported as disjoint with a warning.
          var assistant = TypeAssistantServer.FindSurfaceAssistant(shapeB);

          if (assistant is null)
          {
            access.AddWarning("Non-crossing Input", "The surface in the second parameter does not intersect the curve plane.");

            access.SetItem(0, 0);
            access.SetItem(1, false);
            access.SetItem(2, false);
            return;
          }

          // The slice result is cast to an object array. Null entries and entries that do not
          // convert to curves are skipped.
          var slices = (object[])assistant.Slice(shapeB, plane, tolerance);

          foreach (var slice in slices)
          {
            if (slice is null) continue;
            var rcurve =  CurveBroker.ToRhinoCurve(slice);

            if (rcurve is null) continue;

            curvesB.Add(rcurve);
          }
        }
      }

      // This is reached when every section or slice was skipped, leaving nothing to compare.
      if (curvesB.Count == 0)
      {
        access.AddError("Invalid Input", "The second input did not yield any testable curves.");
        return;
      }

      // Main processing
      int relation;

      bool a_cin_b = false;
      bool b_cin_a = false;
      bool overlap = false;

      foreach (var cb in curvesB)
      {
        // The returned enum is compared as an integer against the RegionContainment values.
        relation = (int)Curve.PlanarClosedCurveRelationship(curveA, cb, plane, tolerance);

        // A single crossing is enough to make the whole relation intersecting, whatever the other
        // B curves do.
        if (relation == (int)RegionContainment.MutualIntersection)
        {
          access.SetItem(0, 3);
          access.SetItem(1, false);
          access.SetItem(2, false);
            return;
        }
        else if (relation == (int)RegionContainment.Disjoint) overlap = true;
        else if (relation == (int)RegionContainment.AInsideB) a_cin_b = true;
        else if (relation == (int)RegionContainment.BInsideA) b_cin_a = true;
      }

      // A disjoint pair sets the flag named overlap. For example, if every B curve is disjoint the
      // result is 0. If one B curve sits inside A and another contains A, both containment flags
      // are set, and that also gives 0. Disjoint pieces mixed with only one kind of containment
      // fall through to that containment case.
      if ((overlap && !a_cin_b && !b_cin_a) || (a_cin_b && b_cin_a))
      {
        access.SetItem(0, 0);
        access.SetItem(1, false);
        access.SetItem(2, false);
      }
      else if (a_cin_b)
      {
        access.SetItem(0, 1);
        access.SetItem(1, true);
        access.SetItem(2, false);
      }
      else if (b_cin_a)
      {
        access.SetItem(0, 2);
        access.SetItem(1, false);
        access.SetItem(2, true);
      }
    }
  }
}
