/*
 * Internal axis selector backed by Byte, so each value takes one byte; X is zero and Y is one.
 */
using System;
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Grasshopper.Expressions;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Flex;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Primitives;
using Grasshopper.Undo;
using Eto.Forms;
using Grasshopper.UI.Snap;
using Grasshopper.UI.ColourPicker.Models;
using Grasshopper.UI.Animation;

namespace Grasshopper.UI.Grid
{
  internal enum GridDirection : Byte
  {
    X,
    Y,
  }
}
