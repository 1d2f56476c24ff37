// Stand-in for the host scripting core (Rhino.Runtime.Code): converts parameter values between the script and the host.

namespace Rhino.Runtime.Code.Execution;

public interface IParamValueConverter
{
  ParamConverterIdentity Id { get; }
  ParamType TargetType { get; }
  bool Cast(ConvertDirection direction, object data, out object target);
}
