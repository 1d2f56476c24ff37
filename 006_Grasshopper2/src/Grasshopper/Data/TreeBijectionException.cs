using System;

namespace Grasshopper.Data
{
  /// <summary>Parallel methods between two trees were provided trees with different topologies.</summary>
  public sealed class TreeBijectionException : Exception
  {
    /// <summary>
    /// Thrown when two trees used together do not match in path count or in per-twig leaf count.
    /// </summary>
    public TreeBijectionException(string message) : base(message)
    { }

    public TreeBijectionException(string message, Exception inner) : base(message, inner)
    { }

    /// <summary>
    /// Used by WithPaths and WithMetaData when path or leaf counts differ.
    /// </summary>
    public TreeBijectionException()
      : this("A tree may not be constructed from differently sized arrays.")
    { }
  }
}
