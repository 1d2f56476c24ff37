using System;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Indicates that a cyclical graph has been detected.
  /// </summary>
  public sealed class CyclicalGraphException : Exception
  {
    /// <summary>
    /// Thrown with a fixed message only; it carries no data on which objects form the cycle.
    /// </summary>
    public CyclicalGraphException()
      : base("A cyclical graph has been detected. The solution will short-circuit.") { }
  }
}
