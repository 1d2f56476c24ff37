namespace Grasshopper2.Expressions;

/// <summary>
/// Thrown when an expression cannot be parsed given its specification.
/// </summary>
public sealed class ParsingException : Exception
{
  /// <summary>
  /// Initializes a new instance of the <see cref="ParsingException"/> class.
  /// </summary>
  /// <param name="message">The exception message.</param>
  public ParsingException(string message)
    : base(message)
  {
  }
}
