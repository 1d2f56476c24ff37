/*
 * Writes a small shape file by hand with two Z records that end after their Z values and lack the
 * measurement section. It checks that the reader returns both shapes, and that the second one's
 * first point shows the first record was read only to its real end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper2.FileTypes.ESRI;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Shape files whose Z records leave out the optional measurement section.</summary>
  public class ShapeFileZRecordTests : IDisposable
  {
    readonly string _dir = Directory.CreateTempSubdirectory("g2shp-").FullName;
    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Header integers are written big-endian, but BinaryWriter writes little-endian, so the value
    /// is reversed first.
    /// </summary>
    static void Big(BinaryWriter w, int value) => w.Write(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(value));

    // One Z record of two points, (x, y, z) and (x + 1, y, z + 1), with no measurement section.
    static byte[] Record(ESRI_TypeCode code, double x, double y, double z)
    {
      var body = new MemoryStream();
      var w = new BinaryWriter(body);
      w.Write((int)code);
      // 32 bytes for the bounding box, four doubles, left zero.
      w.Write(new byte[32]);
      // Multipoint records have no part count or part starts; the other records hold one part
      // starting at point 0.
      if (code != ESRI_TypeCode.MultiPointZ) { w.Write(1); }
      w.Write(2);
      if (code != ESRI_TypeCode.MultiPointZ) { w.Write(0); }
      w.Write(x); w.Write(y); w.Write(x + 1); w.Write(y);
      // Z range of the two points, then on the next line their z values; no M range or M values
      // follow.
      w.Write(z); w.Write(z + 1);
      w.Write(z); w.Write(z + 1);
      return body.ToArray();
    }

    [Theory]
    [InlineData(ESRI_TypeCode.PolylineZ)]
    [InlineData(ESRI_TypeCode.PolygonZ)]
    [InlineData(ESRI_TypeCode.MultiPointZ)]
    public void RecordAfterAZRecordWithoutMeasurementsIsReadWhole(ESRI_TypeCode code)
    {
      var records = new[] { Record(code, 0, 0, 1), Record(code, 5, 5, 3) };
      var file = System.IO.Path.Combine(_dir, "z.shp");
      using (var w = new BinaryWriter(File.Create(file)))
      {
        Big(w, 9994);
        w.Write(new byte[20]);
        // File length in 16-bit words: the 100-byte header plus each record's 8-byte header and
        // body.
        Big(w, (100 + records.Sum(r => 8 + r.Length)) / 2);
        w.Write(1000);
        w.Write((int)code);
        w.Write(new byte[64]);
        for (int i = 0; i < records.Length; i++)
        {
          Big(w, i + 1);
          Big(w, records[i].Length / 2);
          w.Write(records[i]);
        }
      }

      var shapes = new ShapeFile(file).Shapes.ToArray();

      Assert.Equal(2, shapes.Length);
      Assert.False(shapes[0].ContainsMeasurementData);
      Assert.Equal(new Point3d(5, 5, 3), shapes[1] switch
      {
        PolylineShape s => s.Polylines[0][0].Point,
        PolygonShape s => s.Polygons[0][0].Point,
        MultiPointShape s => s.Points[0].Point,
        _ => Point3d.Unset,
      });
    }
  }
}
