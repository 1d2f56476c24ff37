using Eto.Drawing;
using Rhino.Geometry;
using System;
using Grasshopper2.Extensions;
using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Graphing
{
  /// <summary>
  /// Holds intervals per branch of the tree; a null tree is rejected at construction.
  /// </summary>
  public sealed class IntervalGraph
  {
    #region Constructor

    /// <summary>
    /// Constructs a new interval graph.
    /// </summary>
    public IntervalGraph(Tree<Interval> tree)
    {
      Tree = tree ?? throw new ArgumentNullException(nameof(tree));
    }
    #endregion

    #region Properties

    /// <summary>
    /// The data tree.
    /// </summary>
    public Tree<Interval> Tree { get; }

    #endregion
  }
}
