// Stand-in for the host scripting core (Rhino.Runtime.Code): the name and type a script declares for one of its parameters.

namespace Rhino.Runtime.Code.Execution;

public class ParamSpec
{
  public ParamSpec(string name, ParamType type)
  {
    Name = name;
    ValueType = type ?? ParamType.Any;
  }

  public string Name { get; }
  public ParamType ValueType { get; }
}
