using System;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;

namespace Grasshopper2.Parameters.Pickers
{
  /// <summary>
  /// Bit flags for curve picking. Values 0x4 to 0x10 are not assigned.
  /// </summary>
  [Flags]
  public enum CurvePickerTypes
  {
    None = 0x0,

    /// <summary>
    /// Curves include lines, polylines, conics, arcs, beziers and nurbs curves.
    /// </summary>
    Curves = 0x1,

    /// <summary>
    /// Edges are oriented boundaries
    /// </summary>
    Edges = 0x2,

    Lines = 0x20,
    Polylines = 0x40,
    Triangles = 0x80,
    Rectangles = 0x100,
    Circles = 0x200,
    Arcs = 0x400,

    /// <summary>
    /// 0x7E3 already includes Curves, Edges and every shape from Lines to Arcs, so All equals
    /// 0x7E3.
    /// </summary>
    All = 0x7E3 | Edges,
  }
}
