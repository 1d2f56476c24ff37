/*
 * Wraps a tree of intervals for graphing; a null tree is rejected with ArgumentNullException.
 */
using Grasshopper.Data;
using Rhino.Geometry;
using System;

namespace Grasshopper.UI.Graphing
{
  public sealed class IntervalGraph
  {
    public IntervalGraph(Tree<Interval> tree)
    {
      Tree = tree ?? throw new ArgumentNullException(nameof(tree));
    }

    public Tree<Interval> Tree { get; }
  }
}
