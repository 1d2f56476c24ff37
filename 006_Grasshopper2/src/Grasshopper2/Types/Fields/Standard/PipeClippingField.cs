/*
 * Clips a field to tubes around curves. A point counts as inside when it lies within the radius
 * field's value of its closest point on any stored curve. Curves are copied at construction.
 * Storage writes the base data, then the radius, then the curve count, then each curve keyed by
 * its index, and the reader follows the same order.
 */
using Rhino.Runtime;
using GrasshopperIO;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Fields.Standard;

[IoId("00000000-9bac-46e7-bc00-909d89b148be")]
public class PipeClippingField : AbstractClippingField
{
  public PipeClippingField(Field field, Curve[] curves, Field radius, bool invert)
    : base(field, invert)
  {
    // Null curves are dropped. The rest are duplicated, so later edits to the caller's curves do
    // not change this field.
    _curves = curves.RemoveAll(c => c is null).Convert(c => c.DuplicateCurve());
    Radius = radius ?? throw new ArgumentNullException(nameof(radius));
  }

  private readonly Curve[] _curves;

  public PipeClippingField(GrasshopperIO.IReader reader)
    : base(reader)
  {
    Radius = reader.Storable<Field>(nameof(Radius));

    // The count is needed to rebuild the array, because each curve is keyed by a name built from
    // "Curve" and its index.
    var count = reader.Integer32("Count");
    _curves = new Curve[count];
    for(var i = 0; i < count; i++)
      _curves[i] = reader.CommonObject(new GrasshopperIO.Name(nameof(Curve), i)) as Curve;
  }

  public override void Store(GrasshopperIO.IWriter writer)
  {
    base.Store(writer);

    writer.Storable(nameof(Radius), Radius);

    writer.Integer32("Count", _curves.Length);
    for(var i = 0; i < _curves.Length; i++)
      writer.CommonObject(new GrasshopperIO.Name(nameof(Curve), i), _curves[i]);
  }

  public override string Name => "Pipe Clip";

  public Field Radius { get; }

  /// <summary>
  /// Stops at the first curve whose tube holds the point. A curve whose ClosestPoint call fails is
  /// skipped.
  /// </summary>
  protected override bool IsInside(Point3d point)
  {
    for(var i = 0; i < _curves.Length; i++)
      if(_curves[i].ClosestPoint(point, out var t))
      {
        var p = _curves[i].PointAt(t);
        // The radius is sampled at the curve point, not at the query point. For example, if the
        // radius field gives 2 at p, a point 1.5 away is inside.
        var r = Radius.ScalarAt(p);

        if (point.DistanceTo(p) <= r)
          return true;
      }

    return false;
  }
}
