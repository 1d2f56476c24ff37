/*
 * Named colour roles for icons: background and foreground tones, status colours, selection states,
 * shine and shade, and five-step sets for analysis, input, output and symbolic items.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Expressions;
using Grasshopper.UI.Flex;
using Grasshopper.Undo;
using Rhino.Geometry;
using Rhino.Geometry.Topology;
using Rhino.Display;
using DelaunayGeneration;
using GrasshopperIO;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Animation;
using Grasshopper.Doc;
using Grasshopper.Graphing.Core;

namespace Grasshopper.UI.Icon
{
  public enum SpecialColour
  {
    // Should be far enough away from other numbers
    None = 0x3010204,
    /// <summary>
    /// Each member after None counts up by one from it, so inserting or reordering a member
    /// renumbers all that follow. No member is zero, so none equals default(SpecialColour).
    /// </summary>
    Background,
    BackgroundWeak,
    BackgroundFirm,
    BackgroundStark,
    Foreground,
    ForegroundWeak,
    ForegroundFirm,
    ForegroundStark,
    Hint,
    Success,
    Warning,
    Error,
    Selected,
    Unselected,
    Shine,
    Shade,
    Bland,
    AnalysisShine,
    AnalysisLight,
    Analysis,
    AnalysisDark,
    AnalysisEdge,
    InputShine,
    InputLight,
    Input,
    InputDark,
    InputEdge,
    OutputShine,
    OutputLight,
    Output,
    OutputDark,
    OutputEdge,
    SymbolicShine,
    SymbolicLight,
    Symbolic,
    SymbolicDark,
    SymbolicEdge
  }
}
