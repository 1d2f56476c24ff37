// Stand-in for the older node editor's SDK: the cast the type hints share: the data item's value when
// it is of the type, else the item's own cast, else the plain conversions of GH_Convert.
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters.Hints
{
  internal static class GH_HintCast
  {
    public static bool To<T>(object data, out object target)
    {
      target = null;
      if (data is null)
        return true;
      var value = GH_Convert.Unwrap(data);
      if (value is T)
      {
        target = value;
        return true;
      }
      var cast = default(T);
      if (data is IGH_Goo goo && goo.CastTo(ref cast))
      {
        target = cast;
        return true;
      }
      if (typeof(T) == typeof(double) && GH_Convert.ToDouble(value, out var d, GH_Conversion.Both))
        target = d;
      else if (typeof(T) == typeof(int) && GH_Convert.ToInt32(value, out var i, GH_Conversion.Both))
        target = i;
      else if (typeof(T) == typeof(bool) && GH_Convert.ToBoolean(value, out var b, GH_Conversion.Both))
        target = b;
      else if (typeof(T) == typeof(string))
        target = GH_Convert.ToString(value);
      return target != null;
    }
  }
}
