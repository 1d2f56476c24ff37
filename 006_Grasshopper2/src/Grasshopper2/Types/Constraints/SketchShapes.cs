using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2.Types.Constraints.Consol;
using Arc = Grasshopper2.Types.Constraints.Consol.Arc;
using Circle = Grasshopper2.Types.Constraints.Consol.Circle;
using Line = Grasshopper2.Types.Constraints.Consol.Line;
using Point = Grasshopper2.Types.Constraints.Consol.Point;

namespace Grasshopper2.Types.Constraints;

/// <summary>
/// Traces the entities of a sketch as loose (x, y) points, for drawing them and for
/// measuring how far the sketch reaches.
/// </summary>
internal static class SketchShapes {
  /// <summary>
  /// Each entity becomes a short run of points: one for a point, two for a line, and 97 or 65
  /// samples for curves. Unknown entities give nothing, so they add nothing to the bounds.
  /// </summary>
  public static IEnumerable<(double X, double Y)> Shape(Sketch sketch, Entity entity) {
    switch (entity) {
      case Point point: {
        return new[] { (sketch[point.X], sketch[point.Y]) };
      }

      case Line line: {
        return new[] {
          (sketch[line.Start.X], sketch[line.Start.Y]),
          (sketch[line.End.X], sketch[line.End.Y])
        };
      }

      case Circle circle: {
        double cx = sketch[circle.Centre.X];
        double cy = sketch[circle.Centre.Y];
        double r = sketch[circle.Radius];

        // 97 samples at steps of pi/48 run from angle 0 through 2*pi, so the first and last points
        // meet and the outline closes.
        return Enumerable.Range(0, 97).Select(i => (
          cx + r * Math.Cos(i * Math.PI / 48),
          cy + r * Math.Sin(i * Math.PI / 48)));
      }

      case Arc arc: {
        double cx = sketch[arc.Centre.X];
        double cy = sketch[arc.Centre.Y];
        double ax = sketch[arc.Start.X] - cx;
        double ay = sketch[arc.Start.Y] - cy;
        double bx = sketch[arc.End.X] - cx;
        double by = sketch[arc.End.Y] - cy;
        // The radius is taken from the start point only, so an end point off that circle still
        // sets the direction but not the distance.
        double radius = Math.Sqrt(ax * ax + ay * ay);
        double start = Math.Atan2(ay, ax);
        double sweep = Math.Atan2(by, bx) - start;
        // The sweep is counter-clockwise from start to end and always lies in (0, 2*pi]. Ends at
        // the same angle give a full turn rather than nothing.
        while (sweep <= 0) {
          sweep += 2 * Math.PI;
        }

        return Enumerable.Range(0, 65).Select(i => (
          cx + radius * Math.Cos(start + sweep * i / 64),
          cy + radius * Math.Sin(start + sweep * i / 64)));
      }

      case Bend bend:
        return BendShape(
          sketch[bend.Start.X], sketch[bend.Start.Y],
          sketch[bend.End.X], sketch[bend.End.Y],
          sketch[bend.Bulge]);

      default:
        return Enumerable.Empty<(double X, double Y)>();
    }
  }

  /// <summary>
  /// A chord bulged to one side by <paramref name="bulge"/>: 0 leaves it where it is,
  /// 1 is that same distance again as a semicircle, -1 the mirror.
  /// </summary>
  public static IEnumerable<(double X, double Y)> BendShape(
    double x0, double y0, double x1, double y1, double bulge) {
    double dx = x1 - x0;
    double dy = y1 - y0;
    double chord = Math.Sqrt(dx * dx + dy * dy);
    // A zero bulge or a zero-length chord would divide by zero below, so the chord alone is
    // returned.
    if (Math.Abs(bulge) < 1e-9 || chord == 0) {
      return new[] { (x0, y0), (x1, y1) };
    }

    // Signed sagitta, measured along the left normal of the chord.
    double depth = bulge * chord / 2;
    // Circle through both ends with the given sagitta. For example, a chord of 2 and a bulge of 1
    // give depth 1 and radius (1 + 1) / 2 = 1, a semicircle centred on the chord's midpoint.
    double radius = (chord * chord / 4 + depth * depth) / (2 * depth);
    double nx = -dy / chord;
    double ny = dx / chord;
    double ox = (x0 + x1) / 2 + nx * (depth - radius);
    double oy = (y0 + y1) / 2 + ny * (depth - radius);
    // The radius keeps its sign until the centre is placed, so a negative bulge puts the centre on
    // the other side. Only after that is it made positive for drawing.
    radius = Math.Abs(radius);

    double start = Math.Atan2(y0 - oy, x0 - ox);
    // The sweep is four times the arctangent of the bulge, so a bulge of 1 sweeps pi. A positive
    // bulge turns clockwise from the start point.
    double sweep = 4 * Math.Atan(Math.Abs(bulge)) * (bulge > 0 ? -1 : 1);
    return Enumerable.Range(0, 65).Select(i => (
      ox + radius * Math.Cos(start + sweep * i / 64),
      oy + radius * Math.Sin(start + sweep * i / 64)));
  }

  /// <summary>Where a guide's through-point sits and which way it runs.</summary>
  public static ((double X, double Y) At, (double X, double Y) Direction) GuideThrough(Sketch sketch, Guide guide) {
    var reader = new Reader(sketch);
    var at = reader.Anchor(guide);
    var direction = reader.Direction(guide);
    return ((at.X.Value, at.Y.Value), (direction.X.Value, direction.Y.Value));
  }

  /// <summary>The two ends of a line, arc or bend; false for anything else.</summary>
  public static bool Ends(Entity curve, out Point start, out Point end) {
    switch (curve) {
      case Line line:
        start = line.Start;
        end = line.End;
        return true;

      case Arc arc:
        start = arc.Start;
        end = arc.End;
        return true;

      case Bend bend:
        start = bend.Start;
        end = bend.End;
        return true;

      default:
        start = end = null;
        return false;
    }
  }

  /// <summary>The extent of every entity's shape, always including the origin.</summary>
  public static (double MinX, double MinY, double MaxX, double MaxY) Bounds(Sketch sketch) {
    // Starting at zero keeps the origin inside the extent even when every shape lies off to one
    // side, or when the sketch is empty.
    double minx = 0, miny = 0, maxx = 0, maxy = 0;
    foreach (var entity in sketch.Entities) {
      foreach (var (x, y) in Shape(sketch, entity)) {
        minx = Math.Min(minx, x);
        maxx = Math.Max(maxx, x);
        miny = Math.Min(miny, y);
        maxy = Math.Max(maxy, y);
      }
    }
    return (minx, miny, maxx, maxy);
  }
}
