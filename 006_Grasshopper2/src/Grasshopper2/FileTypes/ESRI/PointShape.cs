/*
 * Reads a single-point shapefile record, keeping its coordinates and any measurement. It then adds
 * the point to a Rhino document, named by its record index.
 */
using System;
using System.IO;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper2.FileTypes.ESRI
{
  public class PointShape
    : Shape
  {
    public PointShape(ESRI_TypeCode code, int index, BinaryReader reader)
      : base(code, index)
    {
      switch (code)
      {
        case ESRI_TypeCode.Point:
          Point = reader.ReadESRI_Point(ESRI_PointOrder.XY);
          break;
        case ESRI_TypeCode.PointM:
          Point = reader.ReadESRI_Point(ESRI_PointOrder.XYM);
          break;
        case ESRI_TypeCode.PointZ:
          // A PointZ record carries both Z and M, so both are read.
          Point = reader.ReadESRI_Point(ESRI_PointOrder.XYZM);
          break;
        default:
          // Any other type code throws before anything is read.
          throw (new ArgumentException("Code is not valid for a point shape."));
      }
    }

    public override ShapeType Type
    {
      get { return (ShapeType.Point); }
    }

    public ESRI_Point Point { get; set; }

    public override bool ContainsElevationData => Point.HasElevation;

    public override bool ContainsMeasurementData => Point.HasMeasurement;

    /// <summary>
    /// A zero-size box whose minimum and maximum are both the point.
    /// </summary>
    public override BoundingBox BoundingBox => new BoundingBox(Point.Point, Point.Point);

    public override void AddToDocument(RhinoDoc doc, ObjectAttributes attributes)
    {
      attributes = attributes.Duplicate();
      // For example, Index 4 with M = 2.5 is named "ESRI[4, M=2.500000]".
      if (!ContainsMeasurementData)
        attributes.Name = string.Format("ESRI[{0}]", Index);
      else
        attributes.Name = string.Format("ESRI[{0}, M={1:0.000000}]", Index, Point.Measurement);

      doc.Objects.AddPoint(Point.Point, attributes);
    }
  }
}
