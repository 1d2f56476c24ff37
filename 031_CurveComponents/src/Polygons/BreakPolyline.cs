/*
 * Splits a polyline into pieces at each interior vertex where the angle between its two adjoining
 * segments is at or below a threshold. Process reads the polyline and the angle, Break produces
 * the fragments lazily, and the result is turned into an array once so the same fragments can be
 * output and counted. Neighbouring fragments share the vertex where the split happened.
 */
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.Collections;
using Rhino.Geometry;

namespace CurveComponents.Polygons;

[IoId("00000000-8664-42db-9bb5-3d7fb47e0a8e")]
[Author("ObleDor")]
public sealed class BreakPolyline : Component
{
  public BreakPolyline()
    : base(new Nomen("Break Polyline", "Break a polyline at all vertices whose angles are below a given threshold.", "Curve", "Line"))
  { }

  public BreakPolyline(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // The default input is a regular 12-gon of radius 1, which the next line stretches to an
    // ellipse-like shape twice as wide (x scaled by 2, y by 0.5).
    var polyline = Polyline.CreateInscribedPolygon(new Circle(Plane.WorldXY, 1.0), 12);
    polyline.Transform(Rhino.Geometry.Transform.Scale(Plane.WorldXY, 2.0, 0.5, 1.0));

    inputs.AddPolyline("Polyline", "Pl", "Polyline to break.").Set(polyline);
    inputs.AddAngle("Angle", "Av", "Breaking threshold for vertex interior angles.").Set(Angle.FromDegrees(90.0));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPolyline("Polyline Fragments", "Fr", "Left over fragments after breaking the input at all indicated vertices.", Access.Twig);
    outputs.AddInteger("Fragment Count", "Fn", "Number of fragments.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Polyline polyline);
    access.GetItem(1, out Angle angle);

    // ToArray runs the iterator once, so the twig and the count come from one set of fragments.
    var fragments = Break(polyline, angle.Radians).ToArray();
    access.SetTwig(0, fragments);
    access.SetItem(1, fragments.Length);
  }

  private static IEnumerable<Polyline> Break(Polyline polyline, double limit)
  {
    var fragment = new Polyline(polyline.Count);
    fragment.Add(polyline[0]);

    // The first and last vertices have only one neighbour, so they are never tested; on a closed
    // polyline this means the seam vertex never causes a break.
    for (var i = 1; i < polyline.Count - 1; ++i)
    {
      var vertex = polyline[i];
      fragment.Add(vertex);

      var dirA = polyline[i - 1] - vertex;
      var dirB = polyline[i + 1] - vertex;
      // VectorAngle returns a value between 0 and π, with π for a straight run and values near 0
      // for a sharp spike. With the default 90° limit, a corner whose two edges meet at 60°
      // breaks, and one at 120° does not.
      if (Vector3d.VectorAngle(dirA, dirB) <= limit)
      {
        yield return fragment;
        // The new fragment starts at the break vertex, so consecutive fragments connect end to
        // start.
        fragment = new Polyline();
        fragment.Add(vertex);
      }
    }

    fragment.Add(polyline.Last);
    yield return fragment;
  }
}
