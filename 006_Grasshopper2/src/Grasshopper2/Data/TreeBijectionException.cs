/*
 * Sealed exception for failed tree construction, offering the usual message and inner-exception
 * constructors.
 */
using System;

namespace Grasshopper2.Data
{
  public sealed class TreeBijectionException : Exception
  {
    public TreeBijectionException(string message)
      : base(message) { }

    public TreeBijectionException(string message, Exception inner)
      : base(message, inner) { }

    /// <summary>
    /// Chains to the message constructor with a default mismatched-size text.
    /// </summary>
    public TreeBijectionException()
      : this("A tree may not be constructed from differently sized arrays.") { }
  }
}
