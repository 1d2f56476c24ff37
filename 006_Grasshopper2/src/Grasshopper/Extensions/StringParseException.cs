using System;

namespace Grasshopper.Extensions;

/// <summary>
/// Exception that is thrown when <see cref="string"/>.Parse fails.
/// </summary>
[Serializable]
public class StringParseException : Exception
{
  /// <summary>
  /// Initializes a new instance of the StringParseException class with a specified error message.
  /// </summary>
  /// <param name="message">Message that describes the error.</param>
  public StringParseException(string message) : base(message)
  { }
}
