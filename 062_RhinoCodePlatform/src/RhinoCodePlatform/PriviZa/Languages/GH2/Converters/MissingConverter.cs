/*
 * Stands in for a converter whose id could not be resolved, keeping the requested id and a
 * message. It accepts any parameter type but refuses every conversion by throwing a
 * ParamConverterException that carries that message.
 */
using Grasshopper2.Types;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using System;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters
{
  /// <summary>Blank converter to use if we can't find the Id in the conversion server.</summary>
  public sealed class MissingConverter : ParamValueConverter
  {
    #region --- identity ---

    public static ParamConverterIdentity Identity { get; } = new ParamConverterIdentity(new Guid("8aaa8210-85bb-4e98-881c-e2f3c308fdf6"), "Missing Converter!", "teltera.gh2.rhino");

    #endregion
    #region --- properties ---

    public Guid ConverterId { get; private set; } = Guid.Empty;
    public string MissingMessage { get; private set; } = String.Empty;

    #endregion
    #region --- constructors ---

    public MissingConverter(Guid converterId, string message) : base(Identity, ParamType.Any) {

      ConverterId = converterId;
      MissingMessage = message;
    }

    #endregion
    #region --- overrides ---

    /// <summary>
    /// Never returns, in either direction; the stored message becomes the exception text.
    /// </summary>
    public override bool Cast(ConvertDirection direction, object data, out object target) => throw new ParamConverterException(MissingMessage);
    public override string ToString() => $"Missing Converter {ConverterId}";

    #endregion
  }
}
