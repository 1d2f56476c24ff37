/*
 * Path error that carries a message from the caller, such as for empty archived paths or invalid
 * sub-path lengths.
 */
using System;

namespace Grasshopper.Data
{
  public class PathException : Exception
  {
    public PathException(string message) : base(message)
    {
    }
  }

}
