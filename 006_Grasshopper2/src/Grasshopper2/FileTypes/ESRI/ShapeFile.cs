/*
 * Opens a .shp file, decodes its 100-byte header and then reads records one after another until
 * reading fails, keeping them in file order. The header's type code is collapsed into a single
 * ShapeType for the whole file, while each record is decoded separately by Shape.TryParseRecord
 * into its own subclass. All reading happens in the constructor. Afterwards Shapes exposes the
 * records and FindShape looks one up by record number. The header code, length and version are
 * kept as read.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.FileTypes.ESRI
{
    public class ShapeFile
    {
        readonly int _fileCode;
        readonly int _fileLength;
        readonly int _fileVersion;

        readonly List<Shape> _shapes = new List<Shape>();

        public ShapeFile(string filePath)
        {
            // The extension test is an exact string match, so a path ending in .SHP is rejected.
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException("filePath");
            if (Path.GetExtension(filePath) != ".shp")
                throw new ArgumentException("filePath must represent a Shape file with the extension *.shp");

            // The stream and reader live only for the constructor, so every record must be parsed
            // here.
            using (var fstream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (var reader = new BinaryReader(fstream))
            {
                ESRI_TypeCode fileType;
                // This consumes the first 36 header bytes: code, 20 skipped bytes, length, version
                // and type.
                ParseHeaderFileData(reader, out _fileCode, out _fileLength, out _fileVersion, out fileType);
                // The Z and M variants collapse into their base kind, so a PolygonZ file reports
                // Polygon. An unknown code throws before any record is read.
                switch (fileType)
                {
                    case ESRI_TypeCode.Point:
                    case ESRI_TypeCode.PointZ:
                    case ESRI_TypeCode.PointM:
                        ShapeType = ShapeType.Point;
                        break;
                    case ESRI_TypeCode.MultiPoint:
                    case ESRI_TypeCode.MultiPointZ:
                    case ESRI_TypeCode.MultiPointM:
                        ShapeType = ShapeType.MultiPoint;
                        break;
                    case ESRI_TypeCode.Polyline:
                    case ESRI_TypeCode.PolylineZ:
                    case ESRI_TypeCode.PolylineM:
                        ShapeType = ShapeType.Polyline;
                        break;
                    case ESRI_TypeCode.Polygon:
                    case ESRI_TypeCode.PolygonZ:
                    case ESRI_TypeCode.PolygonM:
                        ShapeType = ShapeType.Polygon;
                        break;
                    case ESRI_TypeCode.MultiPatch:
                        ShapeType = ShapeType.MultiPatch;
                        break;
                    default:
                        throw new InvalidDataException("ESRI shape file contains an unrecognised shape type constraint.");
                }
                // The remaining 64 bytes are the eight header bounds doubles; skipping them
                // completes 36 + 64 = 100 bytes, so the first record header comes next.
                var waste = reader.ReadBytes(64); // Finish up Header

                // The loop is left only through the catch below. Null results from TryParseRecord
                // are still added, so Shapes can contain nulls.
                for (int i = 0; i < int.MaxValue; i++)
                {
                    // Reading the next record can be a little cumbersome, but there are an awful lot of
                    // potential corner cases and exceptions that can have to be dealt with.
                    try
                    {
                        var shape = Shape.TryParseRecord(reader);
                        _shapes.Add(shape);
                    }
                    catch
                    {
                        // Any exception while parsing a record ends reading. Records already added
                        // are kept and the constructor finishes normally.
                        return;
                    }
                }
            }
        }

        private static void
        ParseHeaderFileData(BinaryReader reader, out int fileCode, out int fileLength, out int fileVersion, out ESRI_TypeCode typeCode)
        {
            fileCode = reader.ReadInt32Big();   // Really should be equal to 9994, big endian.

            var waste = reader.ReadBytes(20);   // unused and unimportant zero bytes.

            // For example, a stored value of 50 words gives 100 bytes.
            fileLength = reader.ReadInt32Big() * 2; // big endian, stored in 16-bit words.
            fileVersion = reader.ReadInt32Little(); // little endian
            typeCode = (ESRI_TypeCode)reader.ReadInt32Little();

        }

        /// <summary>
        /// Reads eight doubles in x, y, z, m order and packs the M range into a Point2d, with X as
        /// the minimum and Y as the maximum.
        /// </summary>
        private static void ParseHeaderGeometricData(BinaryReader reader, out BoundingBox fileBounds, out Point2d fileMBounds)
        {
            double xMin = reader.ReadDouble();
            double yMin = reader.ReadDouble();
            double xMax = reader.ReadDouble();
            double yMax = reader.ReadDouble();

            double zMin = reader.ReadDouble();
            double zMax = reader.ReadDouble();
            double mMin = reader.ReadDouble();
            double mMax = reader.ReadDouble();

            fileBounds = new BoundingBox(xMin, yMin, zMin, xMax, yMax, zMax);
            fileMBounds = new Point2d(mMin, mMax);
        }

        public int FileCode => _fileCode;
        public int FileLength => _fileLength;
        public int FileVersion => _fileVersion;
        public ShapeType ShapeType { get; }

        public IEnumerable<Shape> Shapes => _shapes;
        /// <summary>
        /// The fast path returns the entry whose list position equals its record number. Otherwise
        /// a linear scan matches on Index, skipping nulls, and returns null if nothing matches.
        /// </summary>
        public Shape FindShape(int index)
        {
            if (index < 0)
                throw new IndexOutOfRangeException("Shape file indices are never negative");

            if (index < _shapes.Count && _shapes[index] != null && _shapes[index].Index == index)
                return _shapes[index];

            foreach (var shape in _shapes)
            {
                if (shape != null && shape.Index == index)
                    return shape;
            }

            return null;
        }
    }
}
