/*
 * Exception for negative path elements; it always carries the same fixed message and takes no
 * arguments.
 */
using System;

namespace Grasshopper.Data
{
  public class NegativePathIndexException : Exception
  {
    public NegativePathIndexException() : base("Path elements may not be negative values")
    {
    }
  }
}
