/*
 * Reports which quadrants of a plane a point or curve touches, numbered 1 to 4 anticlockwise,
 * starting with positive x and y. A point is classified directly from its plane coordinates. A
 * curve is converted to NURBS, mapped into world XY so that the plane's axes become world X and Y,
 * and cut into spans. A span whose bounding box lies within one quadrant marks that quadrant at
 * once, and any other span is sampled point by point. The marked quadrants are output in ascending
 * order.
 */
using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;

using Rhino.Geometry;

using static Grasshopper2.Extensions.ArrayEx;

namespace IntersectComponents.Regional
{
  [IoId("00000000-97c8-4088-be4e-ee1322382ed4")]
  [Author("ObleDor")]
  public sealed class PlaneQuadrant : Component
  {
    public PlaneQuadrant() : base(new Nomen("Plane Quadrant", "Test in which plane quadrants a shape resides.", "Intersect", "Relation", 1, Rank.Obscure)) { }
    public PlaneQuadrant(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Point or curve to examine.", Access.Item).Set(new Circle(new Point3d(1, 1, 0), 0.35));
      inputs.AddPlane("Plane", "Pl", "Reference plane.", Access.Item).Set(Plane.WorldXY);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Quadrant Indices", "Ri", "List of all plane quadrants that overlap with the shape.", Access.Twig);
    }

    protected override void Process(Grasshopper2.Components.IDataAccess access)
    {
      var input_shape = default(object);
      access.GetItem(0, out input_shape);
      var input_plane = default(Plane);
      access.GetItem(1, out input_plane);

      var exist1 = false;
      var exist2 = false;
      var exist3 = false;
      var exist4 = false;

      if (input_shape is Point3d input_point)
      {
        Quadrant(input_point, input_plane, ref exist1, ref exist2, ref exist3, ref exist4);
      }
      else
      {
        var curve_ass = default(ICurveAssistant);
        access.VerifyCurveAssistant(input_shape, out curve_ass);
        var rh_curve = curve_ass.ConvertToNurbsCurve(input_shape);
        if (rh_curve is null)
        {
          access.AddError("Invalid Data", "Only data which can be converted into NURBS curves can be used in this component."); return;
        }

        rh_curve.Transform(Transform.PlaneToPlane(input_plane, Plane.WorldXY));
        for (int i = 0; i < rh_curve.SpanCount; i++)
        {
          var span_interval = rh_curve.SpanDomain(i);
          // The default circle, centred at (1,1) with radius 0.35, has every span's box inside
          // quadrant 1, so it outputs just 1 without any sampling.
          var span_curve = rh_curve.Trim(span_interval);
          if (span_curve is null)
          {
            continue;
          }

          var bbox = span_curve.GetBoundingBox(true);
          var quadrant = Quadrant(bbox);
          switch (quadrant)
          {
            case 1: exist1 = true; break;
            case 2: exist2 = true; break;
            case 3: exist3 = true; break;
            case 4: exist4 = true; break;
            default:
              {
                Quadrant(span_curve, ref exist1, ref exist2, ref exist3, ref exist4);
                break;
              }
          }

          span_curve.Dispose();
        }
      }

      var indices = new int[0];
      if (exist1) { indices = indices.Append(1); }
      if (exist2) { indices = indices.Append(2); }
      if (exist3) { indices = indices.Append(3); }
      if (exist4) { indices = indices.Append(4); }

      // No quadrant is marked when, for example, a point's projection onto the plane fails.
      if (indices.Length == 0)
      {
        access.AddError("Undefined Relation.", "No valid quadrant relationship could be determined.");
        return;
      }

      access.SetTwig(0, Garden.TwigFromList(indices));
    }

    private static void Quadrant(Point3d point, Plane plane, ref bool q1, ref bool q2, ref bool q3, ref bool q4)
    {
      if (!plane.ClosestParameter(point, out var u, out var v))
      {
        return;
      }

      // Zero counts as positive on both axes, so the origin falls in quadrant 1 and a point on the
      // negative u axis falls in quadrant 2.
      if (u >= 0.0)
      {
        if (v >= 0.0)
        {
          q1 = true;
        }
        else
        {
          q4 = true;
        }
      }
      else if (v >= 0.0)
      {
        q2 = true;
      }
      else
      {
        q3 = true;
      }
    }

    private static void Quadrant(Curve span, ref bool q1, ref bool q2, ref bool q3, ref bool q4)
    {
      // The span is divided into 50 segments per degree with the ends included, so a cubic span
      // gives 151 sample points.
      span.DivideByCount(span.Degree * 50, true, out var points);
      foreach (var point in points)
      {
        Quadrant(point, Plane.WorldXY, ref q1, ref q2, ref q3, ref q4);
      }
      // Points where the span reaches its extremes in X and Y are added, because a bulge across an
      // axis can peak between two samples.
      foreach (var t in span.ExtremeParameters(Vector3d.XAxis))
      {
        Quadrant(span.PointAt(t), Plane.WorldXY, ref q1, ref q2, ref q3, ref q4);
      }
      foreach (var t in span.ExtremeParameters(Vector3d.YAxis))
      {
        Quadrant(span.PointAt(t), Plane.WorldXY, ref q1, ref q2, ref q3, ref q4);
      }
    }

    private int Quadrant(BoundingBox box)
    {
      // Zero again counts as positive, so a box that touches an axis from the positive side still
      // belongs to a single quadrant.
      if (box.Min.X >= 0)
      {
        if (box.Min.Y >= 0)
        {
          return 1;
        }
        else if (box.Max.Y < 0)
        {
          return 4;
        }
      }
      else if (box.Max.X < 0)
      {
        if (box.Min.Y >= 0)
        {
          return 2;
        }
        else if (box.Max.Y < 0)
        {
          return 3;
        }
      }

      // A result of -1 means the box straddles an axis, and Process then falls back to sampling
      // the span.
      return -1;
    }
  }
}
