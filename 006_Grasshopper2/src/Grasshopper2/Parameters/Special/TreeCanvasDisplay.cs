/*
 * Four ways to show a data tree on a canvas. PathList is zero, so an unset value shows the path
 * list.
 */
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.Types;
using Grasshopper2.UI;
using Eto.Forms;
using Eto.Drawing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Parameters.Special
{
  public enum TreeCanvasDisplay
  {
    PathList,
    Topology,
    SparseDiagram,
    FullDiagram,
  }

}
