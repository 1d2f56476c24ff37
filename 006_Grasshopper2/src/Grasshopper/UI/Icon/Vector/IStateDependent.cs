using Eto.Drawing;
using Grasshopper.UI.Primitives;
using Grasshopper.Undo;
using Grasshopper.UI.Skinning;
using Brush = Eto.Drawing.Brush;
using Pen = Eto.Drawing.Pen;
using Point = Grasshopper.UI.Text.Point;
using GrasshopperIO;
using Grasshopper.Animation.Core;
using System.Collections.Concurrent;
using Grasshopper.UI.Grid;
using Grasshopper.UI.Slider;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Animation;
using Grasshopper.UI.ColourPicker.Models;
using Grasshopper.UI.Icon;
using Grasshopper.Expressions;
using Grasshopper.UI.Skinning.Preference.ColourScheme;

namespace Grasshopper.UI.Icon.Vector
{
  using Pancake.Core;
}
