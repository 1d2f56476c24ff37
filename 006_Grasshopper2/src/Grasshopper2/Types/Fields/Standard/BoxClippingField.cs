/*
 * Clipping field whose region is the union of one or more boxes: a point is inside if any box
 * contains it. A bounding box around all the boxes is built once and checked first, so points
 * outside it are rejected without testing each box.
 */
using System;
using System.Linq;
using System.Numerics;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields;
using GrasshopperIO;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-6A85-4240-A06F-353056132589")]
  public class BoxClippingField : AbstractClippingField
  {
    private readonly Box[] _boxes;
    private readonly BoundingBox _bounds;
    public BoxClippingField(Field field, Box region, bool invert) : base(field, invert)
    {
      _boxes = new[] { region };
      _bounds = region.BoundingBox;
    }

    public BoxClippingField(Field field, System.Collections.Generic.IEnumerable<Box> regions, bool invert) : base(field, invert)
    {
      _boxes = regions.ToArray();
      // An empty list would leave no box to seed the bounds from, so it throws.
      if (_boxes.Length == 0)
        throw new ArgumentException("At least a single region is required.");

      var bounds = _boxes[0].BoundingBox;
      // Union grows the bounds in place. For example, boxes spanning x 0..1 and 3..4 give bounds
      // of 0..4, so a point at x = 2 passes the bounds check but fails every box test.
      for (int i = 1; i < _boxes.Length; i++)
        bounds.Union(_boxes[i].BoundingBox);
      _bounds = bounds;
    }

    public BoxClippingField(IReader reader) : base(reader)
    {
      _bounds = reader.BoundingBox("_bounds");
      // The count is read first so the array can be sized. The boxes are then read under the same
      // indexed names that Store writes.
      _boxes = new Box[reader.Integer32("count")];
      for (int i = 0; i < _boxes.Length; i++)
        _boxes[i] = reader.Box(new Name("box", i));
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.BoundingBox("_bounds", _bounds);
      writer.Integer32("count", _boxes.Length);
      for (int i = 0; i < _boxes.Length; i++)
        writer.Box(new Name("box", i), _boxes[i]);
    }

    public override string Name => "Box Clip";
    protected override bool IsInside(Point3d point)
    {
      if (!_bounds.Contains(point))
        return false;

      for (int i = 0; i < _boxes.Length; i++)
        if (_boxes[i].Contains(point, false))
          return true;
      return false;
    }
  }
}
