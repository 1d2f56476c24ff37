// Stand-in for the host scripting core (Rhino.Runtime.Code): raised when a parameter value can not be converted.

namespace Rhino.Runtime.Code.Execution;

public class ParamConvertException : ParamConverterException
{
  public ParamConvertException(Type sourceType, IParamValueConverter converter)
    : base($"Can not convert {sourceType} with {converter.Id}") { }

  public ParamConvertException(string sourceName, IParamValueConverter converter)
    : base($"Can not convert {sourceName} with {converter.Id}") { }
}
