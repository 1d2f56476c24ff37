// Stand-in for the host SDK: Rhino.Geometry.BrepLoop, a closed chain of trims on a Brep face.
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  public class BrepLoop : GeometryBase
  {
    readonly Brep _brep;
    internal readonly List<BrepTrim> _trims = new List<BrepTrim>();

    internal BrepLoop(Brep brep, int index, BrepFace face, BrepLoopType type)
    {
      _brep = brep;
      LoopIndex = index;
      Face = face;
      LoopType = type;
    }

    public Brep Brep => _brep;
    public int LoopIndex { get; }
    public BrepFace Face { get; }
    public BrepLoopType LoopType { get; }
    public BrepTrimList Trims => new BrepTrimList(_brep, _trims);
    public ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.BrepLoop, LoopIndex);

    /// <summary>The loop's edges joined into one 3d curve.</summary>
    public Curve To3dCurve()
    {
      var curves = _trims.Where(t => t.Edge != null).Select(t => t.Edge.DuplicateCurve()).ToList();
      if (curves.Count == 0) return null;
      var joined = Curve.JoinCurves(curves, 1e-6);
      return joined.Length == 1 ? joined[0] : null;
    }

    public Curve To2dCurve()
    {
      var pc = new PolyCurve();
      foreach (var t in _trims) pc.AppendSegment(t);
      return pc.SegmentCount > 0 ? pc : null;
    }

    public override bool Transform(Transform xform) => false;
    public override BoundingBox GetBoundingBox(bool accurate) => To3dCurve()?.GetBoundingBox(accurate) ?? BoundingBox.Empty;
    public override GeometryBase Duplicate() => To3dCurve();
  }
}
