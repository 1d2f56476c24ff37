// Stand-in for the host scripting core (Rhino.Runtime.Code): a preprocessor symbol defined for a build.

namespace Rhino.Runtime.Code.Execution;

public sealed class CompileGuard
{
  public CompileGuard(string identifier) { Identifier = identifier; }

  /// <summary>A symbol that is defined (<paramref name="defined"/> true) or undefined for the build.</summary>
  public CompileGuard(string identifier, bool defined) : this(identifier) { Defined = defined; }

  public bool Defined { get; } = true;

  public string Identifier { get; }

  public override string ToString() => Identifier;
}
