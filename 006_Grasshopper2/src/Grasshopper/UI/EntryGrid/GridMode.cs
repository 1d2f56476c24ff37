/*
 * Two grid modes, Tree (0) and List (1); Tree is the value of an uninitialised GridMode, so a
 * field that is never set reads as Tree.
 */
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Expressions;
using Grasshopper.Runtime;
using Grasshopper.Types;
using Grasshopper.Types.Baking;
using Grasshopper.Types.Custom;
using Grasshopper.Types.Data;
using Grasshopper.Types.Graphics;
using Grasshopper.Types.Structure;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Flex;
using Grasshopper.Undo;
using System.Collections.Generic;
using Grasshopper.Graphing.Core;
using Action = System.Action;
namespace Grasshopper.UI.EntryGrid
{
  public enum GridMode
  {
    Tree,
    List,
  }
}
