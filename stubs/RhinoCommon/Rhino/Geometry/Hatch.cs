// Stand-in for the host SDK: Rhino.Geometry.Hatch, a hatch pattern on a plane: its plane, base point,
// pattern rotation and scale, and its boundary loops (closed planar curves, holes found by containment).
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public class Hatch : GeometryBase
  {
    double m_pattern_scale = 1.0;
    Curve m_outer;
    List<Curve> m_inner = new List<Curve>();
    Display.ColorGradient m_gradient;

    Hatch() { }

    public Plane Plane { get; set; } = Plane.WorldXY;
    public Point3d BasePoint { get; set; } = Point3d.Origin;
    public double PatternRotation { get; set; }

    public static Hatch[] Create(Curve curve, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
      => Create(new[] { curve }, hatchPatternIndex, rotationRadians, scale, tolerance);

    /// <summary>One hatch per outer loop, with the curves inside it as holes.</summary>
    public static Hatch[] Create(IEnumerable<Curve> curves, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
    {
      var list = curves?.ToList();
      var breps = Brep.CreatePlanarBrepsWithIndexMap(list, tolerance, out var map);
      if (breps == null) return new Hatch[0];
      return breps.Select((b, i) =>
      {
        b.Faces[0].TryGetPlane(out var plane);
        return new Hatch
        {
          Plane = plane, BasePoint = plane.Origin, PatternRotation = rotationRadians, m_pattern_scale = scale,
          m_outer = list[map[i][0]].DuplicateCurve(), m_inner = map[i].Skip(1).Select(k => list[k].DuplicateCurve()).ToList(),
        };
      }).ToArray();
    }

    /// <summary>Fills the hatch with the gradient instead of its pattern.</summary>
    public void SetGradientFill(Display.ColorGradient fill) => m_gradient = fill?.Duplicate();

    public Curve[] Get3dCurves(bool outer)
      => outer ? (m_outer == null ? new Curve[0] : new[] { m_outer.DuplicateCurve() }) : m_inner.Select(c => c.DuplicateCurve()).ToArray();

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Hatch;

    /// <summary>Scales the pattern by the length the transform gives a unit vector of the hatch plane.</summary>
    public void ScalePattern(Transform xform)
    {
      var x = Plane.XAxis;
      x.Transform(xform);
      if (x.Length > 0)
        m_pattern_scale *= x.Length;
    }

    public override bool Transform(Transform xform)
    {
      var plane = Plane;
      var ok = plane.Transform(xform);
      Plane = plane;
      var point = BasePoint;
      point.Transform(xform);
      BasePoint = point;
      m_outer?.Transform(xform);
      foreach (var c in m_inner) c.Transform(xform);
      return ok;
    }

    public override BoundingBox GetBoundingBox(bool accurate)
      => m_outer == null ? new BoundingBox(Plane.Origin, Plane.Origin) : m_outer.GetBoundingBox(accurate);

    public override GeometryBase Duplicate()
    {
      var dup = new Hatch { Plane = Plane, BasePoint = BasePoint, PatternRotation = PatternRotation, m_pattern_scale = m_pattern_scale,
        m_outer = m_outer?.DuplicateCurve(), m_inner = m_inner.Select(c => c.DuplicateCurve()).ToList(), m_gradient = m_gradient?.Duplicate() };
      CopyUserStrings(dup);
      return dup;
    }
  }
}
