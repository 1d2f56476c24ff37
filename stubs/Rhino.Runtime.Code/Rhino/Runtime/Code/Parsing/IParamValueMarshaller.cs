// Stand-in for the host scripting core (Rhino.Runtime.Code): converts collections of parameter values.

namespace Rhino.Runtime.Code.Parsing;

public interface IParamValueMarshaller : IParamValueConverter
{
}
