/*
 * Reads one polyline record from a shapefile stream into a list of open point runs, one per part.
 * The reader comes in just past the record's type code. The constructor skips the record box and
 * reads the part count, the total point count and the part starts. It then reads XY points, plus
 * elevation and measurement arrays for the Z and M type codes, and splits the result at the part
 * starts. Bounds and the elevation and measurement flags are recomputed from the parts on every
 * read, and AddToDocument adds every part as a polyline under one new group.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

namespace Grasshopper2.FileTypes.ESRI
{
    public class PolylineShape : Shape
    {
        /// <summary>
        /// recordEnd marks where this record stops in the stream. Only the PolylineZ branch
        /// consults it, to decide whether a measurement block is present.
        /// </summary>
        public PolylineShape(ESRI_TypeCode code, int index, BinaryReader reader, long recordEnd) : base(code, index)
        {
            var waste = reader.ReadBytes(32); // bounding box
            int polyCount = reader.ReadInt32Little();
            int totalPointCounts = reader.ReadInt32Little();

            // A set is used for the part starts, so a repeated start index yields no extra split.
            var polyStarts = new HashSet<int>();
            for (int i = 0; i < polyCount; i++)
                polyStarts.Add(reader.ReadInt32Little());

            long remainingBytes = reader.BaseStream.Length - reader.BaseStream.Position;
            // At 16 bytes per point, the declared count must fit in what is left of the file, for
            // example 160 bytes left allows 10 points. This keeps a corrupt count from sizing the
            // list.
            if (totalPointCounts > remainingBytes / 16)
                throw new InvalidDataException("ESRI polyline record declares more points than the file contains.");

            ESRI_PointList world = new ESRI_PointList(totalPointCounts);

            switch (code)
            {
                case ESRI_TypeCode.Polyline:
                    for (int i = 0; i < totalPointCounts; i++)
                        world.Add(reader.ReadESRI_Point(ESRI_PointOrder.XY));
                    break;
                case ESRI_TypeCode.PolylineM:
                    for (int i = 0; i < totalPointCounts; i++)
                        world.Add(reader.ReadESRI_Point(ESRI_PointOrder.XY));
                    waste = reader.ReadBytes(16); // Measurement bounds
                    // The M values sit in their own block after every XY point, so they are set by
                    // point index rather than added.
                    for (int i = 0; i < totalPointCounts; i++)
                        world.SetMeasurement(i, reader.ReadDouble());
                    break;
                case ESRI_TypeCode.PolylineZ:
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

            // Unlike polygons, the parts are left open after splitting.
            Polylines = world.ToSegments(polyStarts);
        }
        public override ShapeType Type => ShapeType.Polyline;
        public List<ESRI_PointList> Polylines { get; }

        public override BoundingBox BoundingBox
        {
            get
            {
                // The box begins empty and unions each part's box, so a record without parts
                // reports an empty box.
                BoundingBox result = BoundingBox.Empty;
                foreach (var item in Polylines)
                    result.Union(item.BoundingBox);
                return result;
            }
        }
        public override bool ContainsElevationData
        {
            get
            {
                // A single part with elevation is enough to report true.
                foreach (var item in Polylines)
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
                foreach (var item in Polylines)
                {
                    if (item.HasMeasurement)
                        return true;
                }

                return false;
            }
        }

        public override void AddToDocument(RhinoDoc doc, ObjectAttributes attributes)
        {
            // Attributes are duplicated before they are renamed and regrouped, leaving the
            // caller's object untouched. Every record gets its own new group and a name such as
            // ESRI[3].
            attributes = attributes.Duplicate();
            attributes.Name = string.Format("ESRI[{0}]", Index);
            int group = doc.Groups.Add();
            attributes.AddToGroup(group);
            foreach (var item in Polylines)
                doc.Objects.AddPolyline(item.ToPolyline(), attributes);
        }
    }
}
