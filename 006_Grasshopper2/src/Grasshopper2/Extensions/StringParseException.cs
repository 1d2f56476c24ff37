using System;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Thrown during a string parse / format operation that was unsuccessful
  /// and yet why it failed is known.
  /// </summary>
  public class StringParseException : Exception
  {
    /// <summary>
    /// Creates a new instance of a <see cref="StringParseException"/>.
    /// </summary>
    /// <param name="message">
    /// Human-readable explanation of the problem.
    /// Any code that catches this exception should
    /// present this information in a readable manner.
    /// </param>
    public StringParseException( string message )
      : base( message )
    {
    }
  }
}
