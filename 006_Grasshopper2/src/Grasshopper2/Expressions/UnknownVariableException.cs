namespace Grasshopper2.Expressions;

/// <summary>
/// Thrown when an expression evaluation attempt cannot complete
/// because a variable is missing from the parent resolver.
/// </summary>
public class UnknownVariableException : Exception
{
  /// <summary>
  /// The name is placed in the message verbatim.
  /// </summary>
  public UnknownVariableException(string name)
    : base($"Variable '{name}' is not defined within the scope of this expression.")
  {
  }
}
