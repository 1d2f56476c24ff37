/*
 * Exception with a fixed message for a sorting key array whose length differs from the twig's.
 */
using System;

namespace Grasshopper2.Data
{
  public sealed class TwigSortException : Exception
  {
    public TwigSortException() : base("Sorting key array must have the same length as the twig.") { }
  }
}
