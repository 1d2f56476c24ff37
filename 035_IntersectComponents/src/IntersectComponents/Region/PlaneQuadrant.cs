/*
 * Reports which quadrants of a reference plane a point or curve touches, as an ascending list of
 * quadrant numbers. Points are classified from their plane parameters. Curves are first mapped so
 * the plane becomes WorldXY, then checked span by span: a bounding-box test runs first, and only
 * spans that cross an axis are sampled. Every path raises the same four flags, which Process turns
 * into the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Components;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace IntersectComponents.Region
{

  [IoId("00000000-97c8-4088-be4e-ee1322382ed4")]
  public sealed class PlaneQuadrant : Component
  {
    public PlaneQuadrant() : base(new Nomen("Plane Quadrant", "Test in which plane quadrant a shape resides.", "Intersect", "Relation", 1, (Rank)21, null))
    {
    }

    public PlaneQuadrant(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Point or curve to categorise.").Set(new Circle(new Point3d(1, 1, 0), 0.35));
      inputs.AddPlane(nameof(Plane), "Pl", "Reference plane.").Set(Plane.WorldXY);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Integer Relation", "Ri", "List of all plane quadrants that intersect with the shape.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object item);
      access.GetItem(1, out Plane plane);

      bool q1 = false, q2 = false, q3 = false, q4 = false;

      if (item is Point3d point)
      {
        Quadrant(point, plane, ref q1, ref q2, ref q3, ref q4);
      }
      else
      {
        access.VerifyCurveAssistant(item, out ICurveAssistant assistant);
        NurbsCurve curve = assistant.ConvertToNurbsCurve(item);
        if (curve is null) { access.AddError("Invalid Data", "Only data which can be converted into Nurbs curves can be used in this component."); return; }

        // Puts the plane's origin at the world origin and its axes on world X and Y, so the later
        // tests only compare coordinates with zero.
        curve.Transform(Transform.PlaneToPlane(plane, Plane.WorldXY));

        for (int i = 0; i < curve.SpanCount; i++)
        {
          Interval dc = curve.SpanDomain(i);
          Curve span = curve.Trim(dc);
          
          if (!(span is null))
          {
            BoundingBox bb = span.GetBoundingBox(true);

            // A result of -1 means the span's box straddles an axis, so the span is sampled
            // instead.
            switch (Quadrant(bb))
            {
              case 1: q1 = true; break;
              case 2: q2 = true; break;
              case 3: q3 = true; break;
              case 4: q4 = true; break;
              default: Quadrant(span, ref q1, ref q2, ref q3, ref q4); break;
            }

            span.Dispose();
          }
        }
      }

      int[] indices = new int[] { };

      // The fixed append order keeps the list ascending, e.g. quadrants 4 and 2 give {2, 4}.
      if (q1) { indices = indices.Append(1); }
      if (q2) { indices = indices.Append(2); }
      if (q3) { indices = indices.Append(3); }
      if (q4) { indices = indices.Append(4); }

      if (indices.Length == 0)
      {
        access.AddError("Undefined Relation.", "No valid quadrant relationship could be determined.");
        return;
      }

      access.SetTwig(0, Garden.TwigFromList(indices));
    }

    /// <summary>
    /// The signs of u and v pick the quadrant: 1 is (+,+), 2 is (-,+), 3 is (-,-) and 4 is (+,-).
    /// Zero counts as positive, e.g. (0, -2) goes to 4. Nothing is set if ClosestParameter fails.
    /// </summary>
    private static void Quadrant(Point3d point, Plane plane, ref bool q1, ref bool q2, ref bool q3, ref bool q4)
    {
      if (plane.ClosestParameter(point, out double u, out double v))
      {
        if (u >= 0)
        {
          if (v >= 0) q1 = true;
          else q4 = true;
        }
        else
        {
          if (v >= 0) q2 = true;
          else q3 = true;
        }
      }
    }

    /// <summary>
    /// Takes a span already mapped into WorldXY. It samples degree*50 segments including both ends
    /// (150 for a cubic), then adds the points extreme in X and Y, which catch a tip that crosses
    /// an axis between two samples.
    /// </summary>
    private static void Quadrant(Curve span, ref bool q1, ref bool q2, ref bool q3, ref bool q4)
    {
      span.DivideByCount(span.Degree * 50, true, out Point3d[] points);
      foreach (Point3d point in points)
        Quadrant(point, Plane.WorldXY, ref q1, ref q2, ref q3, ref q4);

      foreach (double t in span.ExtremeParameters(Vector3d.XAxis))
        Quadrant(span.PointAt(t), Plane.WorldXY, ref q1, ref q2, ref q3, ref q4);

      foreach (double t in span.ExtremeParameters(Vector3d.YAxis))
        Quadrant(span.PointAt(t), Plane.WorldXY, ref q1, ref q2, ref q3, ref q4);
    }

    /// <summary>
    /// Uses the same zero-as-positive rule as the point test, e.g. min (0.2, -1) and max (1, -0.1)
    /// give 4.
    /// </summary>
    private int Quadrant(BoundingBox box)
    {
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

      return -1;
    }
  }
}
