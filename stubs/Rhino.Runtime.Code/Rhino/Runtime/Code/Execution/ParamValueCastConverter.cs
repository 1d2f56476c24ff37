// Stand-in for the host scripting core (Rhino.Runtime.Code): a converter that casts values to its target type as they are
// (no conversion of structures).

namespace Rhino.Runtime.Code.Execution;

public abstract class ParamValueCastConverter : ParamValueConverter
{
  protected ParamValueCastConverter(ParamConverterIdentity id, ParamType targetType) : base(id, targetType) { }
}
