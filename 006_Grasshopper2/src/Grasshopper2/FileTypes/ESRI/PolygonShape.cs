/*
 * Reads one polygon record from a shapefile stream and turns it into a list of closed point rings
 * that can be placed in a Rhino document. The reader arrives just past the record's type code. The
 * constructor then skips the record box and reads the part count, the total point count and the
 * part start indices. It reads the XY points and, depending on the type code, elevation and
 * measurement arrays, then splits the points into parts. Bounds and data flags are worked out from
 * those parts each time they are read, and AddToDocument adds every part to one new group.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

namespace Grasshopper2.FileTypes.ESRI
{
    public class PolygonShape : Shape
    {
        /// <summary>
        /// recordEnd is the stream position where this record stops. Only the PolygonZ branch uses
        /// it, to tell whether an optional measurement block follows.
        /// </summary>
        public PolygonShape(ESRI_TypeCode code, int index, BinaryReader reader, long recordEnd) : base(code, index)
        {
            var waste = reader.ReadBytes(32); // bounding box
            int polyCount = reader.ReadInt32Little();
            int totalPointCounts = reader.ReadInt32Little();
            
            // Part start indices go into a set, so a start listed twice counts once when the
            // points are split into parts.
            var polyStarts = new HashSet<int>();
            for (int i = 0; i < polyCount; i++)
                polyStarts.Add(reader.ReadInt32Little());

            long remainingBytes = reader.BaseStream.Length - reader.BaseStream.Position;
            // The check allows 16 bytes per point against the rest of the whole file, and it runs
            // before the list is allocated. With 100 bytes left, at most 6 points pass.
            if (totalPointCounts > remainingBytes / 16)
                throw new InvalidDataException("ESRI polygon record declares more points than the file contains.");

            ESRI_PointList world = new ESRI_PointList(totalPointCounts);

            switch (code)
            {
                case ESRI_TypeCode.Polygon:
                    for (int i = 0; i < totalPointCounts; i++)
                        world.Add(reader.ReadESRI_Point(ESRI_PointOrder.XY));
                    break;
                case ESRI_TypeCode.PolygonM:
                    for (int i = 0; i < totalPointCounts; i++)
                        world.Add(reader.ReadESRI_Point(ESRI_PointOrder.XY));
                    waste = reader.ReadBytes(16); // Measurement bounds
                    // Measurements follow all XY points in the record, so they are assigned by
                    // index onto points already added.
                    for (int i = 0; i < totalPointCounts; i++)
                        world.SetMeasurement(i, reader.ReadDouble());
                    break;
                case ESRI_TypeCode.PolygonZ:
                    for (int i = 0; i < totalPointCounts; i++)
                        world.Add(reader.ReadESRI_Point(ESRI_PointOrder.XY));
                    waste = reader.ReadBytes(16); // Elevation bounds
                    for (int i = 0; i < totalPointCounts; i++)
                        world.SetElevation(i, reader.ReadDouble());
                    // The measurement section is optional in Z records; a record that ends here has none.
                    if (reader.BaseStream.Position >= recordEnd)
                        break;
                    waste = reader.ReadBytes(16); // Measurement bounds
                    for (int i = 0; i < totalPointCounts; i++)
                        world.SetMeasurement(i, reader.ReadDouble());
                    break;
            }

            // Each part has Close called on it after the split, which is where polygons differ
            // from polylines.
            Polygons = world.ToSegments(polyStarts);
            foreach (var item in Polygons)
                item.Close();
        }
        public override ShapeType Type => ShapeType.Polygon;
        public List<ESRI_PointList> Polygons { get; }
        public override BoundingBox BoundingBox
        {
            get
            {
                // The box starts empty and grows by each part's box, so a shape with no parts
                // returns an empty box.
                BoundingBox result = BoundingBox.Empty;
                foreach (var item in Polygons)
                    result.Union(item.BoundingBox);
                return result;
            }
        }
        public override bool ContainsElevationData
        {
            get
            {
                // The result is true as soon as any one part has elevation, not only when all
                // parts do.
                foreach (var item in Polygons)
                {
                    if (item.HasElevation)
                        return true;
                }

                return false;
            }
        }
        public override bool ContainsMeasurementData
        {
            get
            {
                foreach (var item in Polygons)
                {
                    if (item.HasMeasurement)
                        return true;
                }

                return false;
            }
        }

        public override void AddToDocument(RhinoDoc doc, ObjectAttributes attributes)
        {
            // The method works on a copy, so the caller's attributes keep their own name and
            // groups. Each record is named from its Index, for example ESRI[12], and gets a group
            // of its own so its parts stay together.
            attributes = attributes.Duplicate();
            attributes.Name = string.Format("ESRI[{0}]", Index);
            int group = doc.Groups.Add();
            attributes.AddToGroup(group);
            foreach (var item in Polygons)
                doc.Objects.AddPolyline(item.ToPolyline(), attributes);
        }
    }
}
