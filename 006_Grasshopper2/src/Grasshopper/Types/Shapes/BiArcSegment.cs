using System;
using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Shapes
{
  public sealed class BiArcSegment
  {
    public static BiArcSegment Unset => new BiArcSegment(Rhino.Geometry.Line.Unset);

    /// <summary>
    ///   Construct a BiArc segment using a line.
    /// </summary>
    public BiArcSegment(Line line)
    {
      IsArc = false;
      // A line segment is valid only when the line itself is valid; Arc stays Unset.
      IsLine = line.IsValid;

      Line = line;
      Arc = Arc.Unset;
    }

    /// <summary>
    ///   Construct a BiArc segment using an arc.
    /// </summary>
    public BiArcSegment(Arc arc)
    {
      IsArc = arc.IsValid;
      IsLine = false;

      Arc = arc;
      // Line always holds the chord, so Pa and Pb are defined for arc segments too.
      Line = new Line(arc.StartPoint, arc.EndPoint);
    }


    public BiArcSegment(Point3d a, Point3d b, Vector3d tangentAtA)
    {
      IsArc = false;
      IsLine = false;

      Arc = Arc.Unset;
      Line = new Line(a, b);

      // Without a usable tangent the segment stays invalid, with both flags false.
      if (tangentAtA.IsValid && !tangentAtA.IsTiny(1e-32))
      {
        var nom = b - a;
        // IsParallelTo gives 1 for the same direction, -1 for opposite and 0 for neither. An
        // opposite tangent leaves the segment invalid, because no arc can start at a and point
        // away from b while still ending at b.
        var dot = nom.IsParallelTo(tangentAtA, 0.00000001);

        switch (dot)
        {
          // Reversed
          case -1:
            break;

          // Forward
          case 0:
            IsArc = true;
            Arc = new Arc(a, tangentAtA, b);
            break;

          // Same
          case 1:
            IsLine = true;
            break;
        }
      }
    }

    /// <summary>
    ///   Gets whether or not this arc is a <see cref="Arc" />.
    /// </summary>
    public bool IsArc { get; }

    /// <summary>
    ///   Gets whether or not this arc is a <see cref="Line" />.
    /// </summary>
    public bool IsLine { get; }

    /// <summary>
    /// Gets whether this segment is valid.
    /// </summary>
    public bool IsValid => IsArc || IsLine;

    /// <summary>
    ///   Get the resulting arc, if any.
    /// </summary>
    public Arc Arc { get; }

    /// <summary>
    ///   Get the resulting line, if any.
    /// </summary>
    public Line Line { get; }

    /// <summary>
    ///   Get the underlying shape, be it a line or an arc.
    /// </summary>
    public object Shape
    {
      get
      {
        if (IsArc) return Arc;
        else if (IsLine) return Line;
        else return null;
      }
    }

    /// <summary>
    ///   Evaluate this arc at unit parameter t.
    /// </summary>
    public Point3d Evaluate(double t)
    {
      if (IsLine) return Line.PointAt(t);
      // t is a unit parameter mapped onto the angle domain, so 0 and 1 are always the arc ends
      // whatever its start angle.
      if (IsArc) return Arc.PointAt(Arc.AngleDomain.ParameterAt(t));
      return Point3d.Unset;
    }

    /// <summary>
    /// Get starting point of this bi-arc segment.
    /// </summary>
    public Point3d Pa => Line.From;

    /// <summary>
    /// Get ending point of this bi-arc segment.
    /// </summary>
    public Point3d Pb => Line.To;

    /// <summary>
    /// Get tangent of the starting point of this bi-arc segment.
    /// </summary>
    public Vector3d Ta => IsLine ? Line.UnitTangent : Arc.TangentAt(Arc.AngleDomain.T0);

    /// <summary>
    /// Get tangent of the ending point of this bi-arc segment.
    /// </summary>
    public Vector3d Tb => IsLine ? Line.UnitTangent : Arc.TangentAt(Arc.AngleDomain.T1);

    /// <summary>
    /// Get the length of this bi-arc segment.
    /// </summary>
    public double Length => IsLine ? Line.Length : Arc.Length;

    /// <summary>
    /// Reverses the arc segment by switching the starting and ending points.
    /// </summary>
    public BiArcSegment Reverse()
    {
      // An invalid segment that is neither line nor arc falls through and reverses Arc.Unset.
      if (IsLine)
      {
        return new BiArcSegment(new Line(Line.To, Line.From));
      }

      var arc = Arc;
      // Arc is a struct, so reversing the local copy leaves this segment unchanged.
      arc.Reverse();

      return new BiArcSegment(arc);
    }

    /// <inheritdoc />
    public Curve ToCurve()
    {
      if (IsLine)
      {
        return new LineCurve(Line);
      }

      if (IsArc)
      {
        return new ArcCurve(Arc);
      }

      return null;
    }

    public void Append(PolyCurve curve)
    {
      // Segments of zero length are skipped so the polycurve gets no degenerate pieces; an
      // invalid, non-line segment goes to the arc branch.
      if (IsLine)
      {
        if (Line.Length > 1e-32)
        {
          curve.Append(Line);
        }
      }
      else
      {
        if (Arc.Radius > 1e-32)
        {
          if (Arc.Length > 1e-32)
          {
            curve.Append(Arc);
          }
        }
      }
    }
  }
}
