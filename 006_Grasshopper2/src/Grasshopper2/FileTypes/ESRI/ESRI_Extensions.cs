using System.IO;
using Grasshopper2.Extensions;

namespace Grasshopper2.FileTypes.ESRI
{
  /// <summary>
  /// Shapefile headers mix byte orders, so these helpers state the endianness explicitly at each
  /// call site.
  /// </summary>
  public static class ESRI_Extensions
  {
    /// <summary>
    /// Reads a signed 4 byte (32 bit) integer in big endian order,
    /// which means that the most significant bit is first.
    /// </summary>
    public static int ReadInt32Big(this BinaryReader reader)
    {
      return reader.ReadInt32(Endianness.Big);
    }

    /// <summary>
    /// Reads a signed 4 byte (32 bit) integer in little endian order,
    /// which means that the most significant bit is stored last.
    /// </summary>
    public static int ReadInt32Little(this BinaryReader reader)
    {
      return reader.ReadInt32(Endianness.Little);
    }

    public static ESRI_Point ReadESRI_Point(this BinaryReader reader, ESRI_PointOrder order)
    {
      // X and Y use BinaryReader's default byte order, which is little-endian.
      double x = reader.ReadDouble();
      double y = reader.ReadDouble();

      // A missing Z is stored as 0 and a missing M as NaN. These are exactly the sentinels that
      // HasElevation and HasMeasurement test.
      double z = 0;
      double m = double.NaN;

      switch (order)
      {
        case ESRI_PointOrder.XYM:
          m = reader.ReadDouble();
          break;
        case ESRI_PointOrder.XYZ:
          z = reader.ReadDouble();
          break;
        case ESRI_PointOrder.XYZM:
          z = reader.ReadDouble();
          m = reader.ReadDouble();
          break;
      }

      return (new ESRI_Point(x, y, z, m));
    }
  }
}
