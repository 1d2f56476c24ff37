/*
 * Exception with a fixed message for a negative expansion count.
 */
using System;

namespace Grasshopper2.Data
{
  public sealed class TwigExpandException : Exception
  {
    public TwigExpandException() : base("Expansion count may not be negative") { }
  }
}
