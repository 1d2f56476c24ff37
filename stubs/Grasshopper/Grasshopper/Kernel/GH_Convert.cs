// Stand-in for the older node editor's SDK: conversions between data items, host values and plain
// .NET values.
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
  public static class GH_Convert
  {
    /// <summary>
    /// The value a data item holds, or the object itself when it is not a data item.
    /// </summary>
    internal static object Unwrap(object data) => data is IGH_Goo goo ? goo.ScriptVariable() : data;

    /// <summary>
    /// Primary conversions (same kind of value, or text spelling it) are always made; secondary ones
    /// (reinterpretations) only when asked for.
    /// </summary>
    private static bool Secondary(GH_Conversion level) => (level & GH_Conversion.Secondary) != 0;

    public static bool ToDouble(object data, out double destination, GH_Conversion conversion_level)
    {
      destination = double.NaN;
      switch (Unwrap(data))
      {
        case double d: destination = d; return true;
        case int i: destination = i; return true;
        case float f: destination = f; return true;
        case bool b when Secondary(conversion_level): destination = b ? 1.0 : 0.0; return true;
        case string s:
          return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out destination);
        default: return false;
      }
    }

    /// <summary>Text is taken as is; other values give their text only for secondary conversions.</summary>
    public static bool ToString(object data, out string destination, GH_Conversion conversion_level)
    {
      var value = Unwrap(data);
      destination = value as string ?? (value is not null && Secondary(conversion_level) ? Convert.ToString(value, CultureInfo.InvariantCulture) : null);
      return destination is not null;
    }

    public static bool ToInt32(object data, out int destination, GH_Conversion conversion_level)
    {
      destination = 0;
      switch (Unwrap(data))
      {
        case int i: destination = i; return true;
        case double d when Math.Round(d) == d || Secondary(conversion_level):
          if (double.IsNaN(d) || Math.Abs(d) > int.MaxValue)
            return false;
          destination = (int)Math.Round(d);
          return true;
        case bool b when Secondary(conversion_level): destination = b ? 1 : 0; return true;
        case string s:
          return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out destination);
        default: return false;
      }
    }

    internal static bool ToBoolean(object data, out bool destination, GH_Conversion conversion_level)
    {
      destination = false;
      switch (Unwrap(data))
      {
        case bool b: destination = b; return true;
        case int i when Secondary(conversion_level): destination = i != 0; return true;
        case double d when Secondary(conversion_level): destination = d != 0.0; return true;
        case string s: return bool.TryParse(s, out destination);
        default: return false;
      }
    }

    internal static string ToString(object data)
    {
      var value = Unwrap(data);
      return value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();
    }

    /// <summary>
    /// Text in the form "a To b" is read as a domain; a single number n, as a secondary conversion, as
    /// the domain from 0 to n.
    /// </summary>
    public static bool ToInterval(object data, ref Interval destination, GH_Conversion conversion_level)
    {
      var value = Unwrap(data);
      if (value is Interval interval)
      {
        destination = interval;
        return true;
      }
      if (value is string s)
      {
        var parts = s.Split(new[] { " to ", " To " }, StringSplitOptions.None);
        if (parts.Length == 2 && ToDouble(parts[0].Trim(), out double a, GH_Conversion.Primary) && ToDouble(parts[1].Trim(), out double b, GH_Conversion.Primary))
        {
          destination = new Interval(a, b);
          return true;
        }
      }
      if (Secondary(conversion_level) && ToDouble(value, out double n, GH_Conversion.Both))
      {
        destination = new Interval(0.0, n);
        return true;
      }
      return false;
    }

    /// <summary>
    /// The expression value for a number, integer, boolean, text, point or vector; null otherwise.
    /// </summary>
    public static GH_Variant ToVariant(object data)
    {
      switch (Unwrap(data))
      {
        case GH_Variant v: return v.Duplicate();
        case double d: return new GH_Variant(d);
        case int i: return new GH_Variant(i);
        case bool b: return new GH_Variant(b);
        case string s: return new GH_Variant(s);
        case Point3d p: return new GH_Variant(p);
        case Vector3d v: return new GH_Variant(v);
        default: return null;
      }
    }

    /// <summary>
    /// Makes a variable name out of a nickname: surrounding white space is dropped and inner white
    /// space becomes an underscore.
    /// </summary>
    public static string ToVariableName(string name)
    {
      if (name is null)
        return string.Empty;
      return new string(name.Trim().Select(c => char.IsWhiteSpace(c) ? '_' : c).ToArray());
    }

    public static System.Drawing.Point ToPoint(PointF point) => new System.Drawing.Point((int)Math.Round(point.X), (int)Math.Round(point.Y));

    public static Rectangle ToRectangle(RectangleF rectangle) =>
      Rectangle.FromLTRB((int)Math.Round(rectangle.Left), (int)Math.Round(rectangle.Top), (int)Math.Round(rectangle.Right), (int)Math.Round(rectangle.Bottom));

    /// <summary>
    /// Wraps a plain value in the data item that holds its kind; anything else gets an object wrapper.
    /// </summary>
    internal static IGH_Goo ToGoo(object data)
    {
      switch (data)
      {
        case null: return null;
        case IGH_Goo goo: return goo;
        case double d: return new GH_Number(d);
        case int i: return new GH_Integer(i);
        case bool b: return new GH_Boolean(b);
        case string s: return new GH_String(s);
        case Interval i: return new GH_Interval(i);
        case UVInterval uv: return new GH_Interval2D(uv);
        case Vector3d v: return new GH_Vector(v);
        case Plane p: return new GH_Plane(p);
        case Box b: return new GH_Box(b);
        case Color c: return new GH_Colour(c);
        case Transform x: return new GH_Transform(x);
        default: return (IGH_Goo)ToGeometricGoo(data) ?? new GH_ObjectWrapper(data);
      }
    }

    internal static IGH_GeometricGoo ToGeometricGoo(object data)
    {
      if (data is IGH_GeometricGoo goo)
        return goo;
      switch (Unwrap(data))
      {
        case Point3d p: return new GH_Point(p);
        case Rhino.Geometry.Point p: return new GH_Point(p.Location);
        case Line l: return new GH_Line(l);
        case Curve c: return new GH_Curve(c);
        case Mesh m: return new GH_Mesh(m);
        case Brep b: return b.Faces.Count == 1 ? new GH_Surface(b) : (IGH_GeometricGoo)new GH_Brep(b);
        case Extrusion e: return new GH_Extrusion(e);
        case Surface s: return new GH_Surface(Brep.CreateFromSurface(s));
        case SubD s: return new GH_SubD(s);
        default: return null;
      }
    }
  }
}
