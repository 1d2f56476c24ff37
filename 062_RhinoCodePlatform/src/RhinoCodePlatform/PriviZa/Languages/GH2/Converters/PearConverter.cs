/*
 * Passes values through unchanged, except that incoming pears are unwrapped to their item. An
 * optional inner converter, given at construction, then runs on the unwrapped value, and its
 * result and success flag replace the pass-through.
 */
using Grasshopper2.Data;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using System;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters
{
  /// <summary>
  /// Represent no conversion
  /// </summary>
  public sealed class PearConverter : ParamConverter<object>
  {
    #region --- identity ---

    public static ParamConverterIdentity Identity { get; } = new ParamConverterIdentity(new Guid("8a6cd232-ce2f-46e1-879a-46e3c34e679d"), "No Conversion", "teltera.gh2.rhino");

    public static object Cast(ConvertDirection direction, object data)
    {
      // Only incoming data is unwrapped; outgoing values, pears included, are returned as given.
      if (direction == ConvertDirection.Incoming && data is IPear pear)
        return pear.Item;

      return data;
    }

    #endregion
    #region --- constructors ---

    public PearConverter() : base(Identity)
    {
      Category = "Grasshopper";
      Description = "No conversion";
      TypeName = Id.Name;
    }

    public PearConverter(IParamValueConverter converter) : base(Identity)
    {
      // Rejecting null means _hasConverter being true always implies a usable _converter.
      if (converter is null) throw new ArgumentNullException(nameof(converter));

      _converter = converter;
      _hasConverter = true;
      Category = "Grasshopper";
      Description = "No conversion";
      TypeName = Id.Name;
    }

    #endregion
    #region --- overrides ---

    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      target = Cast(direction, data);
      // Without an inner converter this always succeeds with the unwrapped value; with one, target
      // is overwritten by the inner Cast and its flag is returned.
      return !_hasConverter || _converter.Cast(direction, target, out target);
    }

    #endregion
    #region --- fields ---

    private readonly IParamValueConverter _converter;
    private readonly bool _hasConverter;

    #endregion
  }
}
