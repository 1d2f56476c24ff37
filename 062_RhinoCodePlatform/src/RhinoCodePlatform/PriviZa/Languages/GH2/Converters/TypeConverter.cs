/*
 * A general converter to one target type. Cast unwraps a pear, returns the value if it already is
 * a TTarget, and otherwise asks the Grasshopper conversion server, returning false if that fails.
 * Both directions take the same path, except that a null outgoing value succeeds as null.
 */
using Grasshopper2.Data;
using Grasshopper2.Types.Conversion;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using System;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters
{
  /// <summary>
  /// Simple converter
  /// </summary>
  public sealed class TypeConverter<TTarget> : ParamConverter<TTarget>
  {
    public TypeConverter(string category, Guid id, string name = null) : base(new ParamConverterIdentity(id, name ?? typeof(TTarget).Name, "teltera.gh2.rhino")) => Category = category;

    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      target = null;
      if (data is null && ConvertDirection.Outgoing == direction)
      {
        target = data;
        return true;
      }

      //Check if data is pear and extract item
      if (data is IPear pear)
        data = pear.Item;

      if (data is TTarget td)
      {
        target = td;
        return true;
      }
      else if (ConversionServer.Convert<TTarget>(data, out var convTd))
      {
        target = convTd;
        return true;
      }
      else
      {
        return false;
      }
    }
  }
}
