// Stand-in for the host scripting core (Rhino.Runtime.Code): identity of a parameter value converter.

namespace Rhino.Runtime.Code.Execution;

public sealed class ParamConverterIdentity
{
  public ParamConverterIdentity(Guid id, string name, string source)
  {
    Id = id;
    Name = name;
    Source = source;
  }

  public Guid Id { get; }
  public string Name { get; }
  public string Source { get; }

  public override string ToString() => Name;
}
