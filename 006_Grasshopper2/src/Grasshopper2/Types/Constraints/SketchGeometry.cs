/*
 * Turns a solved sketch into Rhino geometry on a given plane. At maps a point's solved coordinates
 * into the plane. ToCurve uses At to convert one entity, and returns null when the result isn't
 * valid. ToCurves groups entities into chains with SketchChains.Join and converts each segment. It
 * flips the segments marked reversed so each chain runs end to end, then returns each chain as a
 * single part, a polyline when every part is a line, or a polycurve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Grasshopper2.Types.Constraints
{
  internal static class SketchGeometry
  {
    /// <summary>Where a point of the sketch lands on the plane it was created on.</summary>
    public static Point3d At(Consol.Sketch sketch, Consol.Point point, Plane plane)
    {
      return plane.PointAt(sketch[point.X], sketch[point.Y]);
    }

    /// <summary>
    /// The whole sketch as geometry, curves that meet end to end joined together rather than broken up.
    /// </summary>
    public static object[] ToCurves(Consol.Sketch sketch, IEnumerable<Consol.Entity> curves, Plane plane)
    {
      var result = new List<object>();
      foreach (var chain in SketchChains.Join(sketch, curves))
      {
        var parts = new List<object>();
        foreach (var (curve, reversed) in chain.Segments)
        {
          var geometry = ToCurve(sketch, curve, plane);
          switch (geometry)
          {
            case Line line:
              // A reversed line swaps its ends, so its end meets the next segment's start.
              parts.Add(reversed ? new Line(line.To, line.From) : line);
              break;
            case Arc arc:
              if (reversed) arc.Reverse();
              parts.Add(arc);
              break;
            case null:
              break;
            default:
              parts.Add(geometry);
              break;
          }
        }

        // A chain with no valid geometry adds nothing, so the result can hold fewer items than
        // there are chains.
        if (parts.Count == 0) continue;

        if (parts.Count == 1)
          result.Add(parts[0]);
        else if (parts.All(part => part is Line))
        {
          // Since the segments already run head to tail, the first start plus every end gives the
          // vertices; three lines give four points.
          var joined = new Polyline(parts.Count + 1);
          var first = (Line)parts[0];
          joined.Add(first.From);
          foreach (Line line in parts) joined.Add(line.To);
          result.Add(joined);
        }
        else
        {
          var curve = new PolyCurve();
          foreach (var part in parts)
            if (part is Line line)
              curve.Append(line);
            else if (part is Arc arc)
              curve.Append(arc);
          result.Add(curve);
        }
      }
      return result.ToArray();
    }

    /// <summary>An entity as geometry on a plane -- a bend as an arc through its middle, or as a line when it doesn't bulge.</summary>
    public static object ToCurve(Consol.Sketch sketch, Consol.Entity entity, Plane plane)
    {
      // The plane keeps the original axes, so arc angles are measured from the sketch plane's X
      // axis.
      Plane Around(Consol.Point centre) => new Plane(At(sketch, centre, plane), plane.XAxis, plane.YAxis);

      switch (entity)
      {
        case Consol.Line l:
          var line = new Line(At(sketch, l.Start, plane), At(sketch, l.End, plane));
          return line.IsValid ? line : null;

        case Consol.Circle c:
          var circle = new Circle(Around(c.Centre), sketch[c.Radius]);
          return circle.IsValid ? circle : null;

        case Consol.Arc a:
          var centre = sketch[a.Centre.X];
          var centreY = sketch[a.Centre.Y];
          var startX = sketch[a.Start.X] - centre;
          var startY = sketch[a.Start.Y] - centreY;
          var endX = sketch[a.End.X] - centre;
          var endY = sketch[a.End.Y] - centreY;
          var begin = Math.Atan2(startY, startX);
          var sweep = Math.Atan2(endY, endX) - begin;
          while (sweep <= 0) sweep += 2 * Math.PI;
          // The radius comes from the start point alone; the end point only sets the angle.
          var onArc = new Arc(new Circle(Around(a.Centre), Math.Sqrt(startX * startX + startY * startY)), new Interval(begin, begin + sweep));
          return onArc.IsValid ? onArc : null;

        case Consol.Bend b:
          var from = At(sketch, b.Start, plane);
          var to = At(sketch, b.End, plane);
          if (Math.Abs(sketch[b.Bulge]) > 1e-9)
          {
            var middle = new Consol.Reader(sketch).Middle(b);
            var along = new Arc(from, plane.PointAt(middle.X.Value, middle.Y.Value), to);
            // An invalid arc through the three points, such as collinear ones, falls through to
            // the straight chord.
            if (along.IsValid) return along;
          }
          var chord = new Line(from, to);
          return chord.IsValid ? chord : null;
      }
      return null;
    }
  }
}
