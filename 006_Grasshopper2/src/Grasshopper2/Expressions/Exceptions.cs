using System;

namespace Grasshopper2.Expressions
{
  /// <summary>
  /// Exceptions that include compilation issues.
  /// </summary>
  public sealed class CompilationException : Exception
  {
    /// <summary>
    /// Initializes a new exception instance.
    /// </summary>
    /// <param name="message">Message to explain the exception.</param>
    public CompilationException(string message) : base(message) { }
  }

  /// <summary>
  /// Exceptions that occur, specifically during evaluation of components.
  /// </summary>
  public sealed class EvaluationException : Exception
  {
    /// <summary>
    /// Initializes a new exception instance.
    /// </summary>
    /// <param name="message">Message to explain the exception.</param>
    public EvaluationException(string message) : base(message) { }
  }
}
