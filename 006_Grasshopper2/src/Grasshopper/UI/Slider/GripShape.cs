/*
 * Slider grip shapes, Knob (zero), Label and Bar; the name clashes with
 * Grasshopper.UI.Graphing.GripShape, so code importing both namespaces must qualify it.
 */
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Expressions;
using Grasshopper.UI.Animation;
using Pen = Eto.Drawing.Pen;
using Grasshopper.UI.Text;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Flex;

namespace Grasshopper.UI.Slider
{
  public enum GripShape
  {
    Knob,
    Label,
    Bar
  }
}
