using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes;

/// <summary>
/// A ring sector in a plane: the region between an inner and an outer radius about the plane's
/// origin, swept from the plane's x-axis through a fraction of a full turn.
/// </summary>
public sealed class PartialAnnulus
{
    private readonly Plane _plane;
    private readonly double _inner;
    private readonly double _outer;
    private readonly double _sweep;

    /// <summary>
    /// A sweep of 0.5 gives a half ring, 1.0 a full one.
    /// </summary>
    public PartialAnnulus(Plane plane, double innerRadius, double outerRadius, double sweep)
    {
        _plane = plane;
        _inner = innerRadius;
        _outer = outerRadius;
        _sweep = sweep;
    }

    /// <summary>
    /// The closed outline: the outer arc, a radial line in, the inner arc back and a radial line out.
    /// With a zero inner radius the outline is a pie slice. Null when the sector has no area.
    /// </summary>
    public Curve ToRhinoCurve()
    {
        var angle = _sweep * RhinoMath.TwoPI;
        if (!(angle > 0.0) || !(_outer > _inner))
            return null;

        var outer = new Arc(new Circle(_plane, _outer), angle);
        var outline = new PolyCurve();
        outline.Append(outer);
        if (_inner > 0.0)
        {
            var inner = new Arc(new Circle(_plane, _inner), angle);
            inner.Reverse();
            outline.Append(new Line(outer.EndPoint, inner.StartPoint));
            outline.Append(inner);
            outline.Append(new Line(inner.EndPoint, outer.StartPoint));
        }
        else
        {
            outline.Append(new Line(outer.EndPoint, _plane.Origin));
            outline.Append(new Line(_plane.Origin, outer.StartPoint));
        }
        return outline;
    }
}
