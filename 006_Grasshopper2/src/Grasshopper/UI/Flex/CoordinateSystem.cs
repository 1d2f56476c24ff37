/*
 * The three coordinate spaces that IFlexControl.Map converts between and that RegisterIResponsive
 * takes; Screen is the zero default.
 */
using System.CodeDom;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Undo;
using Grasshopper.UI.ContentBrowser;
using Grasshopper.UI.EntryGrid;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Grid;
using Grasshopper.UI.Slider;
using Grasshopper.UI.Snap;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Keys = Eto.Forms.Keys;

namespace Grasshopper.UI.Flex
{
  public enum CoordinateSystem
  {
    Screen,
    Control,
    Content
  }
}
