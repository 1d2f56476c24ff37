// Stand-in for the host scripting core (Rhino.Runtime.Code): converts parameter values between the script and the host.

namespace Rhino.Runtime.Code.Execution;

public interface IParamValueConverter
{
  ParamConverterIdentity Id { get; }
  ParamType TargetType { get; }

  /// <summary>The name of the type the converter makes, as a script writes it.</summary>
  string TypeName { get; }

  /// <summary>The group the converter is listed under (e.g. "System").</summary>
  string Category { get; }
  string Description { get; }
  bool Cast(ConvertDirection direction, object data, out object target);
#if NETCOREAPP
  /// <summary>The converter's icon (none unless the converter has one).</summary>
  Display.ImageSet Image => Display.ImageSet.Empty;
#endif
}
