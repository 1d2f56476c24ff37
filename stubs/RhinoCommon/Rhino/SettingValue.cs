// Stand-in for the host SDK: Rhino.SettingValue, one named value of a PersistentSettings with its text
// form, and the conversions between values and text that a settings store uses. Numbers use the
// invariant culture; sizes, points and rectangles are comma-separated numbers (a rectangle as x,y,width,height
// or, in the TLRB form, top,left,bottom,right), colours are A,R,G,B; lists and dictionaries are the XML
// of PersistentSettingsConverter.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Point = System.Drawing.Point;
using Point3d = Rhino.Geometry.Point3d;

namespace Rhino
{
  public class SettingValue
  {
    internal SettingValue(PersistentSettings parent, string name, object value)
    {
      Parent = parent;
      Name = name;
      RuntimeType = value?.GetType();
      ValueString = ToText(value);
    }

    public PersistentSettings Parent { get; }
    public string Name { get; }
    public string ValueString { get; set; }
    public Type RuntimeType { get; set; }
    /// <summary>The stand-in keeps no default values, so no value counts as its default.</summary>
    public bool ValueSameAsDefault => false;

    public static CultureInfo ParseCulture => CultureInfo.InvariantCulture;

    static string ToText(object value)
    {
      switch (value)
      {
        case null: return null;
        case bool b: return BoolToString(b);
        case int i: return IntegerToString(i);
        case double d: return DoubleToString(d);
        case Color c: return ColorToString(c);
        case Size s: return SizeToString(s);
        case Point p: return PointToString(p);
        case Rectangle r: return RectangleToString(r);
        case Point3d p3: return Point3dToString(p3);
        case string[] list: return PersistentSettingsConverter.ToString(list);
        case KeyValuePair<string, string>[] pairs: return PersistentSettingsConverter.ToString(pairs);
        default: return Convert.ToString(value, ParseCulture);
      }
    }

    public static string BoolToString(bool value) => value.ToString(ParseCulture);
    public static string IntegerToString(int value) => value.ToString(ParseCulture);
    public static string DoubleToString(double value) => value.ToString("R", ParseCulture);
    public static string ColorToString(Color value) => Join(value.A, value.R, value.G, value.B);
    public static string SizeToString(Size value) => Join(value.Width, value.Height);
    public static string PointToString(Point value) => Join(value.X, value.Y);
    public static string RectangleToString(Rectangle value) => Join(value.X, value.Y, value.Width, value.Height);
    public static string RectangleToTLRBString(Rectangle value) => Join(value.Top, value.Left, value.Bottom, value.Right);
    public static string Point3dToString(Point3d value) => string.Join(",", new[] { value.X, value.Y, value.Z }.Select(DoubleToString));

    public static bool TryGetBool(string text, out bool value) => bool.TryParse(text, out value);
    public static bool TryGetInteger(string text, out int value) => int.TryParse(text, NumberStyles.Integer, ParseCulture, out value);
    public static bool TryGetDouble(string text, out double value) => double.TryParse(text, NumberStyles.Float, ParseCulture, out value);

    public static bool TryGetRectangle(string text, out Rectangle value)
    {
      value = Rectangle.Empty;
      if (!TryGetIntegers(text, 4, out var n))
        return false;
      value = new Rectangle(n[0], n[1], n[2], n[3]);
      return true;
    }

    public static bool TryGetRectangleTLRB(string text, out Rectangle value)
    {
      value = Rectangle.Empty;
      if (!TryGetIntegers(text, 4, out var n))
        return false;
      value = Rectangle.FromLTRB(n[1], n[0], n[3], n[2]);
      return true;
    }

    public static bool TryGetStringList(SettingValue setting, string text, string[] defaultValue, out string[] value) =>
      PersistentSettingsConverter.TryParseStringList(text, out value);

    public static bool TryGetStringDictionary(string text, out KeyValuePair<string, string>[] value) =>
      PersistentSettingsConverter.TryParseStringDictionary(text, out value);

    static string Join(params int[] values) => string.Join(",", values.Select(IntegerToString));

    static bool TryGetIntegers(string text, int count, out int[] values)
    {
      var parts = (text ?? string.Empty).Split(',');
      values = new int[count];
      if (parts.Length != count)
        return false;
      for (int i = 0; i < count; i++)
      {
        if (!TryGetInteger(parts[i].Trim(), out values[i]))
          return false;
      }
      return true;
    }
  }
}
