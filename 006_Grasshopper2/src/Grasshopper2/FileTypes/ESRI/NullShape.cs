/*
 * Represents a record without geometry: it reports no elevation, no measurement and an empty
 * bounding box.
 */
using System;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper2.FileTypes.ESRI
{
  public class NullShape
    : Shape
  {
    public NullShape(ESRI_TypeCode code, int index)
      : base(code, index)
    { }

    public override ShapeType Type
    {
      get { return (ShapeType.Null); }
    }

    public override bool ContainsElevationData
    {
      get { return (false); }
    }

    public override bool ContainsMeasurementData
    {
      get { return (false); }
    }

    public override BoundingBox BoundingBox
    {
      get { return (BoundingBox.Empty); }
    }
  }
}
