using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>Blank converter for a script parameter whose type hint id is not among the registered converters.</summary>
  public sealed class MissingConverter : ParamValueConverter
  {
    public static ParamConverterIdentity Identity { get; } = new ParamConverterIdentity(new Guid("0bf01b64-6a43-4b8e-9a0e-2d4e58f3c0a1"), "Missing Converter!", "teltera.gh1.rhino");

    public Guid ConverterId { get; private set; } = Guid.Empty;
    public string MissingMessage { get; private set; } = string.Empty;

    /// <summary>The original id is kept so that the parameter names it and saves it again.</summary>
    public MissingConverter(Guid converterId, string message) : base(Identity, ParamType.Any)
    {
      ConverterId = converterId;
      MissingMessage = message;
    }

    /// <summary>Every cast fails with the stored message, so the script does not get unconverted data.</summary>
    public override bool Cast(ConvertDirection direction, object data, out object target) => throw new ParamConverterException(MissingMessage);
    public override string ToString() => $"Missing Converter {ConverterId}";
  }
}
