using System;

namespace Grasshopper.Data.Mapping
{
  /// <summary>
  /// Represents an Exception that occurred during a mapping in the Grasshopper library.
  /// </summary>
  public class MappingException : Exception
  {
    /// <summary>
    /// Instance constructor.
    /// </summary>
    /// <param name="message">The message to use.</param>
    public MappingException(string message) : base(message) { }
  }
}
