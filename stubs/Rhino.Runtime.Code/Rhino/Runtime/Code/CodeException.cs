// Stand-in for the host scripting core (Rhino.Runtime.Code): an error of making or using a code.

namespace Rhino.Runtime.Code;

public class CodeException : Exception
{
  public CodeException(string message) : base(message) { }
  public CodeException(string message, Exception innerException) : base(message, innerException) { }
}
