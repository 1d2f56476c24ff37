// Stand-in for the host scripting core (Rhino.Runtime.Code): identity of a kind of package environments.

namespace Rhino.Runtime.Code.Environments;

public sealed class EnvironsIdentity : EnvironsSpec
{
  public EnvironsIdentity(string name, string id) : base(id)
  {
    Name = name;
  }

  public string Name { get; }

  public override string ToString() => Id;
}
