/*
 * Reads the body of a multipoint shapefile record into an ESRI_PointList, then adds the points to
 * a Rhino document as a single point cloud. M records follow the XY array with a measurement
 * array, and Z records with an elevation array plus an optional measurement array. Each array
 * after the first is preceded by a 16-byte min/max range, which is skipped. The values are written
 * into the already-added points by index, so they must be read in point order.
 */
using System;
using System.IO;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper2.FileTypes.ESRI
{
  public class MultiPointShape
    : Shape
  {
    public MultiPointShape(ESRI_TypeCode code, int index, BinaryReader reader, long recordEnd)
      : base(code, index)
    {
      // Skips the stored 32-byte bounding box; BoundingBox is recomputed from the points instead.
      reader.ReadBytes(32);
      int nPts = ESRI_Extensions.ReadInt32Little(reader);
      if (nPts < 0)
        throw (new InvalidDataException("Multipoint shape contains a negative point count."));

      Stream stream = reader.BaseStream;
      bool canSeek = stream.CanSeek;
      // Each XY pair takes 16 bytes, so a count above the remaining bytes divided by 16 cannot be
      // satisfied. For example, 160 bytes left allow at most 10 points. Dividing avoids
      // overflowing nPts * 16.
      if (canSeek && nPts > (stream.Length - stream.Position) / 16)
        throw (new InvalidDataException("Multipoint shape point count exceeds the available data."));

      // An unchecked count from an unseekable stream is not used as a capacity.
      Points = canSeek ? new ESRI_PointList(nPts) : new ESRI_PointList();

      // Any other code leaves Points empty after reading only the count.
      switch (code)
      {
        case ESRI_TypeCode.MultiPoint:
          for (int i = 0; i < nPts; i++)
            Points.Add(reader.ReadESRI_Point(ESRI_PointOrder.XY));
          break;

        case ESRI_TypeCode.MultiPointM:
          for (int i = 0; i < nPts; i++)
            Points.Add(reader.ReadESRI_Point(ESRI_PointOrder.XY));
          reader.ReadBytes(16);
          for (int i = 0; i < nPts; i++)
            Points.SetMeasurement(i, reader.ReadDouble());
          break;

        case ESRI_TypeCode.MultiPointZ:
          for (int i = 0; i < nPts; i++)
            Points.Add(reader.ReadESRI_Point(ESRI_PointOrder.XY));
          reader.ReadBytes(16);
          for (int i = 0; i < nPts; i++)
            Points.SetElevation(i, reader.ReadDouble());
          // The M section is optional in Z records; a record that ends here has none.
          if (canSeek && stream.Position >= recordEnd)
            break;
          reader.ReadBytes(16);
          for (int i = 0; i < nPts; i++)
            Points.SetMeasurement(i, reader.ReadDouble());
          break;
      }
    }

    public override ShapeType Type
    {
      get { return (ShapeType.MultiPoint); }
    }

    public ESRI_PointList Points { get; }

    public override bool ContainsElevationData
    {
      get { return (Points.HasElevation); }
    }

    public override bool ContainsMeasurementData
    {
      get { return (Points.HasMeasurement); }
    }

    public override BoundingBox BoundingBox
    {
      get { return (Points.BoundingBox); }
    }

    public override void AddToDocument(RhinoDoc doc, ObjectAttributes attributes)
    {
      // Works on a copy so that the caller's attributes keep their original name.
      attributes = attributes.Duplicate();

      // Only positions go into the cloud, so the measurements are not stored in the document.
      PointCloud cloud = new PointCloud();
      foreach (ESRI_Point point in Points)
        cloud.Add(point.Point);

      attributes.Name = string.Format("ESRI[{0}]", Index);
      doc.Objects.AddPointCloud(cloud, attributes);
    }
  }
}
