/*
 * Abstract base for one decoded shapefile record, holding its record number and type code and
 * declaring the bounds, data flags and document export each geometry kind supplies. TryParseRecord
 * is the entry point: it reads the big-endian record number and content length and the
 * little-endian type code. It then works out where the record ends and hands the reader to the
 * matching subclass, which consumes the rest of the record. Two helpers treat NaN and very large
 * negative doubles as missing values.
 */
using System;
using System.IO;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

namespace Grasshopper2.FileTypes.ESRI
{
    /// <summary>
    /// This class represents a record in an ESRI Shape file.
    /// </summary>
    public abstract class Shape
    {
        readonly ESRI_TypeCode _code;
        public int Index { get; }
        public ESRI_TypeCode ESRI_Type => _code;

        public abstract ShapeType Type { get; }
        public abstract bool ContainsElevationData { get; }
        public abstract bool ContainsMeasurementData { get; }
        public abstract BoundingBox BoundingBox { get; }
        public virtual void AddToDocument(RhinoDoc doc, ObjectAttributes attributes) { }

        /// <summary>
        /// Reads the record number and discards the content length that follows it.
        /// </summary>
        protected Shape(BinaryReader reader)
        {
            Index = reader.ReadInt32Big();
            reader.ReadInt32Big();
        }
        protected Shape(ESRI_TypeCode code, int index)
        {
            _code = code;
            Index = index;
        }

        public static Shape TryParseRecord(BinaryReader reader)
        {
            int recordIndex = reader.ReadInt32Big();
            int footerLength = reader.ReadInt32Big();
            // Header numbers are big-endian while the type code is little-endian, matching the two
            // reader calls used.
            ESRI_TypeCode code = (ESRI_TypeCode)reader.ReadInt32Little();
            // The content length counts 16-bit words from the shape type on, so it gives the record's end.
            long recordEnd = reader.BaseStream.CanSeek ? reader.BaseStream.Position - 4 + footerLength * 2L : long.MaxValue;

            // Worked recordEnd example: a type code ending at position 112 with a content length
            // of 40 words gives 108 + 80 = 188. On a stream that cannot seek, recordEnd is
            // long.MaxValue, so Z records always go on to read a measurement block.
            switch (code)
            {
                case ESRI_TypeCode.NullShape:
                    return new NullShape(code, recordIndex);
                case ESRI_TypeCode.Point:
                case ESRI_TypeCode.PointZ:
                case ESRI_TypeCode.PointM:
                    // Point records are fixed in size, so they get no recordEnd.
                    return new PointShape(code, recordIndex, reader);
                case ESRI_TypeCode.MultiPoint:
                case ESRI_TypeCode.MultiPointZ:
                case ESRI_TypeCode.MultiPointM:
                    return new MultiPointShape(code, recordIndex, reader, recordEnd);
                case ESRI_TypeCode.Polyline:
                case ESRI_TypeCode.PolylineZ:
                case ESRI_TypeCode.PolylineM:
                    return new PolylineShape(code, recordIndex, reader, recordEnd);
                case ESRI_TypeCode.Polygon:
                case ESRI_TypeCode.PolygonZ:
                case ESRI_TypeCode.PolygonM:
                    return new PolygonShape(code, recordIndex, reader, recordEnd);
                // MultiPatch and any unrecognised code return null after only the header and type
                // code have been read.
                case ESRI_TypeCode.MultiPatch:
                    RhinoApp.WriteLine("Sorry, the ESRI shapefile importer does not handle MultiPatch shapes yet...");
                    return null;
            }

            return null;
        }

        /// <summary>
        /// For example, -1e39 and NaN return false, while 0 and -5 return true.
        /// </summary>
        internal static bool IsValidDouble(double number)
        {
            if (double.IsNaN(number))
                return false;
            if (number < -1e38) // Special null value stored in .shp files, see: http://www.esri.com/library/whitepapers/pdfs/shapefile.pdf
                return false;

            return true;
        }
        /// <summary>
        /// This uses the same test as IsValidDouble but maps missing values to NaN, so callers can
        /// store them as numbers, for example -1e39 becomes NaN and 4.5 stays 4.5.
        /// </summary>
        internal static double ProcessDouble(double number)
        {
            if (double.IsNaN(number))
                return double.NaN;
            if (number < -1e38) // Special null value stored in .shp files, see: http://www.esri.com/library/whitepapers/pdfs/shapefile.pdf
                return double.NaN;

            return number;
        }
        
    }
}
