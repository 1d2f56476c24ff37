// Stand-in for the host scripting core (Rhino.Runtime.Code): a package environment is broken (e.g. a half-installed package).

namespace Rhino.Runtime.Code.Environments;

public class CorruptEnvironException : EnvironException
{
  public CorruptEnvironException(string message) : base(message) { }
  public CorruptEnvironException(string message, Exception innerException) : base(message, innerException) { }
}
