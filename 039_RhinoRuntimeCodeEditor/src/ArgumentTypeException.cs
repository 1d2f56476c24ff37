namespace Rhino.Runtime.Code.Editor;

/// <summary>
/// An argument that is not of the type the member expects.
/// </summary>
public class ArgumentTypeException : ArgumentException
{
  public ArgumentTypeException(string paramName, Type expected)
    : base($"Argument is not of type {expected?.FullName}", paramName)
  {
    ExpectedType = expected;
  }

  public Type ExpectedType { get; }
}
