/*
 * Builds one polycurve of lines and arcs by walking a mixed list of points, vectors and numbers in
 * order. Three locals carry the walk (the last constraint kind, the current end point and the
 * current direction), and each Append helper reads and updates them. A point adds a line, or an
 * arc if a tangent came just before it. A vector only sets the direction, and a number extends the
 * curve along that direction. The curve is output even when some items raised errors.
 */
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;

using Numerics = System.Numerics;

using Rhino.Geometry;

namespace CurveComponents.Polygons
{
  /// <summary>
  /// Creates a polyarc from a sequence of tangent constraints and points.
  /// </summary>
  [Author("ObleDor")]
  [IoId("00000000-bcf4-439a-92f5-6e00e5393bb5")]
  public sealed class PolyarcSequence : Component
  {
    public PolyarcSequence() :
      base(new Nomen("Polyarc From Sequence", "Create a polyarc through a sequence of constraints.",
        "Curve", "Line", 30, Rank.Normal))
    { }

    public PolyarcSequence(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default sequence traces a line from the origin to (1,0,0) heading +X, then an arc
      // tangent to +X ending at (1,1,0). That arc is a half circle of radius 0.5 that leaves
      // heading −X. The 2.0 then runs straight to (-1,1,0), and two lines reach (1,2,0).
      inputs.AddGeneric(
        "Sequence", "Sq",
        "Sequence of constraints. Either points, tangent vectors, or segment lengths.",
        Grasshopper2.Parameters.Access.Twig)
      .Set(new object[]
            {
              new Point3d(0, 0, 0),
              new Point3d(1, 0, 0), Vector3d.XAxis,
              new Point3d(1, 1, 0),
              2.0,
              new Point3d(-1, 2, 0),
              new Point3d(1, 2, 0)
            });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Polyarc", "Pa", "Polyarc through all constraints.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig items);

      // Walk state shared by the local functions: constraint is the kind of the last accepted
      // item, point is the current end (Unset until the first vertex), and tangent is the
      // direction used by the next length or arc.
      var polyarc = new PolyCurve();
      var constraint = Constraint.None;
      var point = Point3d.Unset;
      var tangent = Vector3d.Unset;

      // The tangent is used as stored, so after a tangent constraint the vector's magnitude scales
      // the segment, while after a segment it is a unit vector. A negative length runs backwards
      // and flips the stored direction.
      void AppendLength(double length)
      {
        switch (constraint)
        {
          case Constraint.None:
            access.AddError("Invalid constraint order.", "A length constraint is only valid after a vertex or tangent constraint.");
            return;
          case Constraint.Vertex:
          case Constraint.Tangent:
          case Constraint.Length:
            break;
          default:
            return;
        }
        // After a lone vertex the tangent is still Unset, so there is no direction for the segment.
        if (!tangent.IsValid)
        {
          access.AddError("Invalid constraint order.", "A length constraint needs a known direction from a previous segment or tangent constraint.");
          return;
        }
        var line = new Line(point, point + tangent * length);
        polyarc.Append(line);
        constraint = Constraint.Length;
        point = line.To;
        // A zero length still appends a zero-length line but keeps the previous direction.
        if (line.Length > 0)
          tangent = line.UnitTangent;
      }

      void AppendVertex(Point3d vertex)
      {
        switch (constraint)
        {
          case Constraint.None:
            constraint = Constraint.Vertex;
            point = vertex;
            return;

          case Constraint.Vertex:
          case Constraint.Length:
            {
              var seg = new Line(point, vertex);
              polyarc.Append(seg);
              constraint = Constraint.Vertex;
              point = vertex;
              if (seg.Length > 0) // if the segment is of 0 length then there's no change to the current tangent
                tangent = seg.UnitTangent;
              return;
            }
          case Constraint.Tangent:
            {
              // If no arc exists, for example when the vertex lies on the tangent line, the state
              // is reset to Vertex and the call repeats, so a straight line bridges the gap
              // instead.
              var arc = new Arc(point, tangent, vertex);
              if (!arc.IsValid)
              {
                constraint = Constraint.Vertex;
                AppendVertex(vertex);
                return;
              }
              polyarc.Append(arc);
              constraint = Constraint.Vertex;
              point = vertex;
              // The arc's end tangent lets a following length continue smoothly out of the arc.
              tangent = arc.TangentAt(arc.EndAngle);
              return;
            }
          default:
            return;
        }
      }

      // Only the direction is recorded; no geometry is added and the current point stays, so a
      // second tangent in a row replaces the first.
      void AppendTangent(Vector3d tangentʹ)
      {
        if (constraint == Constraint.Tangent)
          access.AddWarning("Invalid consecutive constraints.", "Two consecutive tangent constraints are redundant.");
        constraint = Constraint.Tangent;
        tangent = tangentʹ;
      }

      // Nulls are skipped. Each item is tried as a number, then a point, then a vector, and the
      // first match decides its kind. Anything else raises an error and is dropped while the loop
      // goes on.
      foreach (var item in items.NonNullItems)
      {
        double length = AsLength(item);
        if (!double.IsNaN(length))
        {
          AppendLength(length);
          continue;
        }
        var vertex = AsVertex(item);
        if (vertex.IsValid)
        {
          AppendVertex(vertex);
          continue;
        }
        var tangentʹ = AsTangent(item);
        if (tangentʹ.IsValid)
        {
          AppendTangent(tangentʹ);
          continue;
        }
        access.AddError("Invalid constraint data.", "Only points, vectors and numbers are allowed as polyarc constraints.");
      }

      access.SetItem(0, polyarc);
    }

    private enum Constraint
    {
      None,
      Vertex,
      Tangent,
      Length,
    }

    /// <summary>
    /// Whole numbers, including BigInteger, count as lengths. NaN means no match, so a double that
    /// is itself NaN falls through to the error.
    /// </summary>
    private static double AsLength(object value)
    {
      switch (value)
      {
        case double dbl: return dbl;
        case int n: return n;
        case Numerics.BigInteger bigN: return (double)bigN;
        default: return double.NaN;
      }
    }
    private static Point3d AsVertex(object value)
    {
      switch (value)
      {
        case Point3d pt3: return pt3;
        case Point2d pt2: return pt2.To3d();
        default: return Point3d.Unset;
      }
    }
    private static Vector3d AsTangent(object value)
    {
      switch (value)
      {
        case Vector3d vec3: return vec3;
        case Vector2d vec2: return vec2.To3d();
        default: return Vector3d.Unset;
      }
    }
  }
}
