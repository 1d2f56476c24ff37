/*
 * Unwraps Grasshopper goo into plain script values on the way in and leaves outgoing values
 * untouched, optionally handing the unwrapped value on to an item converter.
 */
using System;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  public sealed class GooConverter : ParamValueConverter, IGH_TypeHint
  {
    readonly IParamValueConverter _converter;
    readonly bool _hasConverter;
    public static ParamConverterIdentity Identity { get; } = new ParamConverterIdentity(new Guid("6A184B65-BAA3-42d1-A548-3915B401DE53"), "No Type Hint", "teltera.converter.gh1");

    public static object Cast(ConvertDirection direction, object data)
    {
      if (direction == ConvertDirection.Incoming)
      {
        if (data is IGH_Goo ghg)
        {
          return ghg.ScriptVariable();
        }
      }
      return data;
    }
    /// <summary>
    /// A goo-aware inner converter receives goo as it is, with only GH_ObjectWrapper unwrapped; any
    /// other converter gets the general unwrapping from Cast.
    /// </summary>
    public static object CastFor(IParamValueConverter converter, ConvertDirection direction, object data)
    {
      if (direction == ConvertDirection.Incoming &&
         converter is IGooConverter)
      {
        if (data is GH_ObjectWrapper ghg)
        {
          return ghg.ScriptVariable();
        }
        return data;
      }
      return Cast(direction, data);
    }

    public GooConverter() : base(Identity, ParamType.Any)
    {
      Category = "Grasshopper";
      Description = "No conversion";
      TypeName = Id.Name;
    }

    public GooConverter(IParamValueConverter itemConverter) : base(Identity, itemConverter.TargetType)
    {
      _converter = itemConverter;
      _hasConverter = true;
    }

    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      if (_hasConverter)
      {
        target = CastFor(_converter, direction, data);
        // The inner converter's result is returned, so its refusal surfaces here; without an inner
        // converter, every value succeeds.
        return _converter.Cast(direction, target, out target);
      }

      target = Cast(direction, data);
      return true;
    }

    public Guid HintID => Id.Id;

    /// <summary>
    /// Entry point for IGH_Typehint, treated as an incoming conversion.
    /// </summary>
    public bool Cast(object data, out object target) => Cast(ConvertDirection.Incoming, data, out target);
  }
}
