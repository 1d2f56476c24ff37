/*
 * Exception with a fixed message for a negative shrink count.
 */
using System;

namespace Grasshopper2.Data
{
  public sealed class TwigShrinkException : Exception
  {
    public TwigShrinkException() : base("Shrink count may not be negative") { }
  }
}
