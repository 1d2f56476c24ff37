/*
 * Holds a node and edge network read from a binary stream: a header in BinaryReader format,
 * followed by a raw deflate payload of zigzag varints. Read checks the version tag and the counts,
 * then decodes node coordinates, edge endpoints, direction flags and optional speeds in that fixed
 * order. It passes the arrays to the constructor, which checks that their lengths agree.
 * Coordinates are integer steps of the header precision; elevations are steps of a fixed 0.1.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Graphs;

using Rhino.Geometry;

namespace VectorComponents.Graphs
{
  internal sealed class MiniGraph
  {
    const string Tag1 = "MiniGraph1";
    const byte FlagElevation = 1;
    const byte FlagSpeeds = 2;
    const double ElevationPrecision = 0.1;

    public MiniGraph(
      string name,
      string source,
      string crs,
      double originX,
      double originY,
      double precision,
      double[] x,
      double[] y,
      double[] z,
      int[] a,
      int[] b,
      bool[] oneWay,
      byte[] speeds)
    {
      // Only array lengths and precision are checked here; endpoint ranges are checked in Read.
      if (x == null || y == null || x.Length != y.Length)
        throw new ArgumentException("Node coordinate arrays must have equal lengths.");
      if (z != null && z.Length != x.Length)
        throw new ArgumentException("Elevation array must match node count.");
      if (a == null || b == null || oneWay == null || a.Length != b.Length || a.Length != oneWay.Length)
        throw new ArgumentException("Edge arrays must have equal lengths.");
      if (speeds != null && speeds.Length != a.Length)
        throw new ArgumentException("Speed array must match edge count.");
      if (!(precision > 0))
        throw new ArgumentOutOfRangeException(nameof(precision));

      Name = name ?? string.Empty;
      Source = source ?? string.Empty;
      Crs = crs ?? string.Empty;
      OriginX = originX;
      OriginY = originY;
      Precision = precision;
      X = x;
      Y = y;
      Z = z;
      A = a;
      B = b;
      OneWay = oneWay;
      Speeds = speeds;
    }

    public string Name { get; }
    public string Source { get; }
    public string Crs { get; }
    public double OriginX { get; }
    public double OriginY { get; }
    public double Precision { get; }
    public double[] X { get; }
    public double[] Y { get; }
    public double[] Z { get; }
    public int[] A { get; }
    public int[] B { get; }
    public bool[] OneWay { get; }
    public byte[] Speeds { get; }
    public int NodeCount => X.Length;
    public int EdgeCount => A.Length;

    public static MiniGraph Read(Stream stream)
    {
      string name, source, crs;
      double originX, originY, precision;
      byte flags;
      int nodeCount, edgeCount;

      // leaveOpen is true so that disposing the reader doesn't close the stream, which the deflate
      // stream still has to read.
      using (var header = new BinaryReader(stream, Encoding.UTF8, true))
      {
        var tag = header.ReadString();
        if (tag != Tag1)
          throw new InvalidDataException("Stream doesn't start with a recognised 'MiniGraph' version code.");

        name = header.ReadString();
        source = header.ReadString();
        crs = header.ReadString();
        originX = header.ReadDouble();
        originY = header.ReadDouble();
        precision = header.ReadDouble();
        flags = header.ReadByte();
        nodeCount = header.ReadInt32();
        edgeCount = header.ReadInt32();
      }

      if (nodeCount < 0 || edgeCount < 0)
        throw new InvalidDataException("MiniGraph header contains a negative element count.");

      using (var deflate = new DeflateStream(stream, CompressionMode.Decompress, true))
      using (var payload = new BufferedStream(deflate))
      {
        var x = Dequantise(ReadDeltas(payload, nodeCount), precision);
        var y = Dequantise(ReadDeltas(payload, nodeCount), precision);
        // Elevation is present only when bit 1 of the flags is set, and it always uses the fixed
        // 0.1 step rather than the header precision.
        var z = (flags & FlagElevation) == 0 ? null : Dequantise(ReadDeltas(payload, nodeCount), ElevationPrecision);

        // Start nodes are stored as a running sum of deltas, and each end node as a signed offset
        // from its start; deltas 3, 0, 2 give starts 3, 3, 5, and offsets 1, -3, 4 then give ends
        // 4, 0, 9.
        var aDeltas = ReadDeltas(payload, edgeCount);
        var bValues = ReadValues(payload, edgeCount);
        for (int i = 0; i < edgeCount; i++)
          bValues[i] += aDeltas[i];

        // Casting to uint turns a negative index into a huge value, so a single comparison rejects
        // both negative indices and indices at or past nodeCount.
        for (int i = 0; i < edgeCount; i++)
          if ((uint)aDeltas[i] >= (uint)nodeCount || (uint)bValues[i] >= (uint)nodeCount)
            throw new InvalidDataException("MiniGraph edge refers to a node outside the node range.");

        var oneWay = new bool[edgeCount];
        for (int i = 0; i < edgeCount; i++)
          oneWay[i] = ReadByte(payload) != 0;

        byte[] speeds = null;
        if ((flags & FlagSpeeds) != 0)
        {
          speeds = new byte[edgeCount];
          for (int i = 0; i < edgeCount; i++)
            speeds[i] = ReadByte(payload);
        }

        return new MiniGraph(name, source, crs, originX, originY, precision, x, y, z, aDeltas, bValues, oneWay, speeds);
      }
    }

    static double[] Dequantise(int[] values, double step)
    {
      var result = new double[values.Length];
      for (int i = 0; i < values.Length; i++)
        result[i] = values[i] * step;
      return result;
    }

    static int[] ReadDeltas(Stream stream, int count)
    {
      var result = new int[count];
      int last = 0;
      for (int i = 0; i < count; i++)
      {
        // Each value is added to the previous decoded one; varints 6, 1, 4 unzigzag to 3, -1, 2
        // and accumulate to 3, 2, 4.
        last += UnZigZag(ReadVarint(stream));
        result[i] = last;
      }
      return result;
    }

    static int[] ReadValues(Stream stream, int count)
    {
      var result = new int[count];
      for (int i = 0; i < count; i++)
        result[i] = UnZigZag(ReadVarint(stream));
      return result;
    }

    /// <summary>
    /// Zigzag maps 0, 1, 2, 3, 4 back to 0, -1, 1, -2, 2, with the low bit as the sign and the
    /// remaining bits as the magnitude.
    /// </summary>
    static int UnZigZag(uint value) => (int)(value >> 1) ^ -(int)(value & 1);

    static uint ReadVarint(Stream stream)
    {
      uint result = 0;
      // Each byte carries seven payload bits, low groups first, and a byte below 0x80 ends the
      // value; 0xAC 0x02 gives 0x2C | 2 << 7 = 300. After five bytes without an end byte, the
      // value is rejected.
      for (int shift = 0; shift < 35; shift += 7)
      {
        var current = ReadByte(stream);
        result |= (uint)(current & 0x7F) << shift;
        if (current < 0x80)
          return result;
      }
      throw new InvalidDataException("Malformed varint in MiniGraph stream.");
    }

    static byte ReadByte(Stream stream)
    {
      // Stream.ReadByte returns -1 at the end of the stream, and this becomes an exception so that
      // truncated data never decodes as zeros.
      int value = stream.ReadByte();
      if (value < 0)
        throw new EndOfStreamException("MiniGraph stream ended prematurely.");
      return (byte)value;
    }
  }
}
