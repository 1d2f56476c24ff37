// Stand-in for the host scripting core (Rhino.Runtime.Code): a preprocessor symbol defined for a build.

namespace Rhino.Runtime.Code.Execution;

public sealed class CompileGuard
{
  public CompileGuard(string identifier) { Identifier = identifier; }

  public string Identifier { get; }

  public override string ToString() => Identifier;
}
