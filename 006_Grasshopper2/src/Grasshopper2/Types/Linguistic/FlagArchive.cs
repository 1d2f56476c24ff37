using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using Eto.Drawing;
using Grasshopper2.Diagnostics;

namespace Grasshopper2.Types.Linguistic;

/// <summary>
/// Draws a language flag from the compact vector artwork shipped as Grasshopper2.Flags.dat.
/// </summary>
internal static class FlagArchive
{
  const string Resource = "Grasshopper2.Flags.dat";

  private static readonly object _lock = new();
  private static readonly Dictionary<string, Flag> _flags = new();
  private static Dictionary<string, byte[]> _records;

  /// <summary>Draws the key's flag into frame, returning whether the archive holds one.</summary>
  internal static bool Draw(Graphics graphics, RectangleF frame, string key)
  {
    Flag flag = Find(key);
    if (flag == null)
      return false;
    flag.Draw(graphics, frame);
    return true;
  }

  internal static bool Contains(string key) => Find(key) != null;

  // Reads the archive once, on the first flag a session asks for. A flag the archive lacks
  // is remembered as absent, so every later draw is one failed dictionary read.
  static Flag Find(string key)
  {
    if (string.IsNullOrEmpty(key))
      return null;
    lock (_lock)
    {
      if (_records == null)
        _records = Load();
      // A null entry records a key that is absent or failed to decode, and it also ends the
      // lookup.
      if (_flags.TryGetValue(key, out Flag flag))
        return flag;
      if (!_records.TryGetValue(key, out var bytes))
      {
        _flags[key] = null;
        return null;
      }
      try
      {
        flag = Flag.Decode(bytes);
      }
      catch (Exception exception)
      {
        // A record that fails to decode is logged once and then cached as absent.
        Logger.Add(exception, $"Flag artwork for '{key}' could not be decoded.");
        flag = null;
      }
      _flags[key] = flag;
      return flag;
    }
  }

  // The archive is a version byte, a record count and every record as its key and its bytes.
  static Dictionary<string, byte[]> Load()
  {
    // Keys are matched ordinally and by case.
    Dictionary<string, byte[]> records = new(StringComparer.Ordinal);
    try
    {
      using Stream stream = typeof(FlagArchive).GetTypeInfo().Assembly.GetManifestResourceStream(Resource);
      if (stream == null)
      {
        Logger.Add(Level.Warning, $"Flag archive '{Resource}' is missing from the assembly.");
        return records;
      }
      using BinaryReader reader = new (stream);
      var version = reader.ReadByte();
      // Any other version leaves the archive empty, and no flag is drawn.
      if (version != 1)
      {
        Logger.Add(Level.Warning, $"Flag archive version {version} is not supported.");
        return records;
      }
      var declared = reader.ReadUInt16();
      for (int i = 0; i < declared; i++)
      {
        // A key is at most 255 characters and a record at most 65535 bytes.
        int length = reader.ReadByte();
        string key = new(reader.ReadChars(length));
        int count = reader.ReadUInt16();
        records[key] = reader.ReadBytes(count);
      }
    }
    catch (Exception exception)
    {
      // Records read before a failure are kept, so a truncated archive still gives its earlier
      // flags.
      Logger.Add(exception, "Flag archive could not be read.");
    }
    return records;
  }

  // Unsigned variable length number, seven bits per byte, least significant group first.
  static ulong Varint(byte[] bytes, ref int at)
  {
    ulong value = 0;
    // Ten groups of seven bits cover 64 bits. An eleventh continuation byte is rejected.
    for (int shift = 0; shift <= 63; shift += 7)
    {
      byte part = bytes[at++];
      value |= (ulong)(part & 127) << shift;
      if ((part & 128) == 0)
        return value;
    }
    throw new InvalidDataException("Flag number is longer than a 64 bit value.");
  }

  // Signed variable length number, zigzag encoded.
  static long Zigzag(byte[] bytes, ref int at)
  {
    ulong value = Varint(bytes, ref at);
    // Zigzag maps 0,1,2,3 to 0,-1,1,-2.
    return (long)(value >> 1) ^ -(long)(value & 1);
  }

  sealed class Flag
  {
    const float Span = 32767.0f; // The largest positive 16 bit value.

    readonly Color[] _colours;   // Distinct fills.
    readonly Shape[] _shapes;   // Rectangles, circles and contours in order.

    private Flag(Color[] colours, Shape[] shapes)
    {
      _colours = colours;
      _shapes = shapes;
    }

    /// <summary>Draw the flag scaled from its 16 bit field onto frame.</summary>
    internal void Draw(Graphics graphics, RectangleF frame)
    {
      // Shape coordinates run from 0 to Span on each axis, so Span maps to the far edge of the
      // frame.
      SizeF scale =new(frame.Width / Span, frame.Height / Span);
      for (int i = 0; i < _shapes.Length; i++)
        _shapes[i].Draw(graphics, frame, scale, _colours, _shapes);
    }

    /// <summary>Decode the flag from its variable length format.</summary>
    internal static Flag Decode(byte[] bytes)
    {
      int at = 0;
      int colourCount = bytes[at++];
      // At least one colour slot exists, so a flag with no colours still indexes safely. That slot
      // holds the default colour.
      var colours = new Color[Math.Max(1, colourCount)];
      for (int i = 0; i < colourCount; i++)
        colours[i] = Color.FromArgb(bytes[at++], bytes[at++], bytes[at++]);
      int total = (int)Varint(bytes, ref at);
      var shapes = new Shape[total];
      for (int i = 0; i < total; i++)
        shapes[i] = Shape.Decode(bytes, ref at);
      return new Flag(colours, shapes);
    }
  }

  enum Kind
  {
    Rectangle,
    Circle,
    Contours,
    Repeat
  }

  sealed class Shape
  {
    readonly Kind _kind;
    readonly int _colour;

    // A rectangle is its two corners, a circle its centre and radius, a repetition
    // the offsets of an earlier shape.
    readonly int[] _numbers;

    // A figure is its closed contours.
    readonly int[][] _contours;
    readonly int _source;

    // Added to a rectangle's width and height.
    const float Seam = 0.5f;

    private Shape(Kind kind, int colour, int[] numbers, int[][] contours, int source)
    {
      _kind = kind;
      _colour = colour;
      _numbers = numbers;
      _contours = contours;
      _source = source;
    }

    /// <summary>Decode the shape.</summary>
    internal static Shape Decode(byte[] bytes, ref int at)
    {
      var tag = bytes[at++];
      // The high nibble is the kind and the low nibble is the colour index, so a flag uses at most
      // 16 colours.
      var kind = (Kind)(tag >> 4);
      int colour = tag & 15;
      switch (kind)
      {
        case Kind.Rectangle: return new(kind, colour, Words(bytes, ref at, 4), null, 0);
        case Kind.Circle: return new(kind, colour, Words(bytes, ref at, 3), null, 0);
        case Kind.Contours:
          {
            var count = (int)Varint(bytes, ref at);
            var contours = new int[count][];
            for (int i = 0; i < count; i++)
              contours[i] = Contour(bytes, ref at);
            return new(kind, colour, null, contours, 0);
          }
        case Kind.Repeat:
          {
            var source = (int)Varint(bytes, ref at);
            var count = (int)Varint(bytes, ref at);
            // Repeat offsets are stored as deltas, which add up to absolute positions.
            var offsets = new int[2 * count];
            int x = 0, y = 0;
            for (int i = 0; i < count; i++)
            {
              x += (int)Zigzag(bytes, ref at);
              y += (int)Zigzag(bytes, ref at);
              offsets[2 * i] = x;
              offsets[2 * i + 1] = y;
            }
            return new(kind, colour, offsets, null, source);
          }
        default: throw new InvalidDataException($"Flag shape kind {kind} is not known.");
      }
    }
    /// <summary>Draw the shape onto graphics inside frame.</summary>
    internal void Draw(Graphics graphics, RectangleF frame, SizeF scale, Color[] colours, Shape[] shapes)
    {
      Draw(graphics, frame, scale, colours, shapes, 0, 0);
    }
    void Draw(Graphics graphics, RectangleF frame, SizeF scale, Color[] colours, Shape[] shapes,
      int ox, int oy)
    {
      // A colour index past the palette falls back to the last colour.
      Color fill = colours[Math.Min(_colour, colours.Length - 1)];
      switch (_kind)
      {
        case Kind.Rectangle:
          {
            float x0 = X(frame, scale, _numbers[0] + ox), y0 = Y(frame, scale, _numbers[1] + oy);
            float x1 = X(frame, scale, _numbers[2] + ox), y1 = Y(frame, scale, _numbers[3] + oy);
            // The seam widens each rectangle by half a unit so that neighbouring fills overlap
            // instead of leaving gaps.
            graphics.FillRectangle(fill, new(x0, y0, x1 - x0 + Seam, y1 - y0 + Seam));
            break;
          }
        case Kind.Circle:
          {
            float cx = X(frame, scale, _numbers[0] + ox), cy = Y(frame, scale, _numbers[1] + oy);
            // The radius is scaled by height only, so the circle stays round in a frame that is
            // not square.
            float radius = _numbers[2] * scale.Height;
            float diameter = 2 * radius;
            graphics.FillEllipse(fill, new(cx - radius, cy - radius, diameter, diameter));
            break;
          }
        case Kind.Contours:
          {
            using var path = new GraphicsPath();
            // The non zero winding rule fills an outer figure and its nested contours
            // together where alternate would cut them away.
            path.FillMode = FillMode.Winding;
            for (int i = 0; i < _contours.Length; i++)
            {
              var corners = _contours[i];
              var points = new PointF[corners.Length / 2];
              for (int j = 0; j < points.Length; j++)
                points[j] = new(X(frame, scale, corners[2 * j] + ox), Y(frame, scale, corners[2 * j + 1] + oy));
              path.AddLines(points);
              path.CloseFigure();
            }
            graphics.FillPath(fill, path);
            break;
          }
        case Kind.Repeat:
          {
            // The offsets are composed onto the symbol's own, so repeats can nest.
            if (_source < 0 || _source >= shapes.Length)
              return;
            var source = shapes[_source];
            for (int i = 0; i < _numbers.Length / 2; i++)
              source.Draw(graphics, frame, scale, colours, shapes,
                ox + _numbers[2 * i], oy + _numbers[2 * i + 1]);
            break;
          }
      }
    }

    static float X(RectangleF frame, SizeF scale, int x) => frame.X + x * scale.Width;
    static float Y(RectangleF frame, SizeF scale, int y) => frame.Y + y * scale.Height;

    // Little endian 16 bit words.
    static int[] Words(byte[] bytes, ref int at, int count)
    {
      var values = new int[count];
      for (int i = 0; i < count; i++)
      {
        values[i] = bytes[at] | bytes[at + 1] << 8;
        at += 2;
      }
      return values;
    }

    static int[] Contour(byte[] bytes, ref int at)
    {
      int count = (int)Varint(bytes, ref at);
      var points = new int[2 * count];
      // The first point is absolute; each later point is a zigzag offset from the one before it.
      int x = bytes[at] | bytes[at + 1] << 8;
      at += 2;
      int y = bytes[at] | bytes[at + 1] << 8;
      at += 2;
      points[0] = x;
      points[1] = y;
      for (int i = 1; i < count; i++)
      {
        x += (int)Zigzag(bytes, ref at);
        y += (int)Zigzag(bytes, ref at);
        points[2 * i] = x;
        points[2 * i + 1] = y;
      }
      return points;
    }
  }
}
