// Stand-in for the older node editor's SDK: a value used in expressions (a number, integer,
// boolean, text, point or vector).
using System;
using System.Globalization;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Expressions
{
  public class GH_Variant
  {
    public GH_Variant() { }
    public GH_Variant(double value) { Type = GH_VariantType.Double; Value = value; }
    public GH_Variant(int value) { Type = GH_VariantType.Integer; Value = value; }
    public GH_Variant(bool value) { Type = GH_VariantType.Boolean; Value = value; }
    public GH_Variant(string value) { Type = value is null ? GH_VariantType.Null : GH_VariantType.String; Value = value; }
    public GH_Variant(Point3d value) { Type = GH_VariantType.Point; Value = value; }
    public GH_Variant(Vector3d value) { Type = GH_VariantType.Vector; Value = value; }

    private GH_Variant(GH_VariantType type, object value) { Type = type; Value = value; }

    internal static GH_Variant CreateNull() => new GH_Variant(GH_VariantType.Null, null);

    public GH_VariantType Type { get; }

    internal object Value { get; }

    internal bool IsNumeric => Type == GH_VariantType.Double || Type == GH_VariantType.Integer || Type == GH_VariantType.Boolean;

    internal double ToDouble()
    {
      switch (Value)
      {
        case double d: return d;
        case int i: return i;
        case bool b: return b ? 1.0 : 0.0;
        default: throw new InvalidCastException("A " + Type + " value is not a number");
      }
    }

    public GH_Variant Duplicate() => new GH_Variant(Type, Value);

    public IGH_Goo ToGoo()
    {
      switch (Value)
      {
        case double d: return new GH_Number(d);
        case int i: return new GH_Integer(i);
        case bool b: return new GH_Boolean(b);
        case string s: return new GH_String(s);
        case Point3d p: return new GH_Point(p);
        case Vector3d v: return new GH_Vector(v);
        default: return null;
      }
    }

    public override string ToString() => Value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : Value?.ToString() ?? Type.ToString();
  }
}
