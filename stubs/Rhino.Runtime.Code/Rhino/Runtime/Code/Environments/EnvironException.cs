// Stand-in for the host scripting core (Rhino.Runtime.Code): an error of a package environment.

namespace Rhino.Runtime.Code.Environments;

public class EnvironException : Exception
{
  public EnvironException(string message) : base(message) { }
  public EnvironException(string message, Exception innerException) : base(message, innerException) { }
}
