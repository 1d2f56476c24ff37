using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.Types;
using System;
using Grasshopper2.UI;
using Eto.Drawing;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Colour;
using Grasshopper2.Data;

using Grasshopper2.UI.Icon;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// Represents options for which data to display on parameter preview.
  /// </summary>
  [Flags]
  public enum TreeViewportDisplay
  {
    /// <summary>
    /// No additional data.
    /// </summary>
    None = 0x0,

    /// <summary>
    /// Show brackets with path info on each branch.
    /// </summary>
    Paths = 0x1,

    /// <summary>
    /// Show the full child index for each item - might get quite crowded.
    /// Only applicable if Paths is also enabled.
    /// </summary>
    Indices = 0x2,

    /// <summary>
    /// Show conduits between parent and child collections to illustrate the fan construct.
    /// </summary>
    Connections = 0x4,
  }

  /// <summary>
  /// Columns shown by the tree viewport.
  /// </summary>
  internal enum ColumnType
  {
    Index,
    Type,
    Item,
    Meta,
  }
}
