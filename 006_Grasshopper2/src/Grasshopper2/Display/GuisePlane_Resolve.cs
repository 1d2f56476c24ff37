/*
 * Resolves a plane's colours and strokes through Defaults.Resolve against a fallback, either a
 * curve guise or another plane, and returns a new plane.
 */
using Eto.Drawing;

namespace Grasshopper2.Display
{
partial class GuisePlane
  {
  /// <summary>
  /// A curve fallback supplies one colour and one stroke for everything. The Y axis is resolved
  /// after the X colour and against it, so a plane that sets only an X colour draws both axes in
  /// that colour. Swapping these two lines would change that.
  /// </summary>
  internal static GuisePlane Resolve(GuisePlane basis, GuiseCurve fallback)
    {
    var colourX       = basis.ColourXAxis;
    var colourY       = basis.ColourYAxis;
    var colourL       = basis.ColourLines;
    var strokeAx      = basis.AxisStroke;
    var strokeL       = basis.LineStroke;
    
    Defaults.Resolve(ref colourX,  fallback.Colour);
    Defaults.Resolve(ref colourY,  colourX);
    Defaults.Resolve(ref colourL,  fallback.Colour);
    Defaults.Resolve(ref strokeAx, fallback.Stroke);
    Defaults.Resolve(ref strokeL,  fallback.Stroke);
    
    return new GuisePlane(colourX, colourY, colourL, strokeAx, strokeL);
    }

  /// <summary>
  /// Each setting is resolved against its own counterpart in the fallback plane.
  /// </summary>
  internal static GuisePlane Resolve(GuisePlane basis, GuisePlane fallback)
    {
    var colourX       = basis.ColourXAxis;
    var colourY       = basis.ColourYAxis;
    var colourL       = basis.ColourLines;
    var strokeAx      = basis.AxisStroke;
    var strokeL       = basis.LineStroke;
    
    Defaults.Resolve(ref colourX,  fallback.ColourXAxis);
    Defaults.Resolve(ref colourY,  fallback.ColourYAxis);
    Defaults.Resolve(ref colourL,  fallback.ColourLines);
    Defaults.Resolve(ref strokeAx, fallback.AxisStroke);
    Defaults.Resolve(ref strokeL,  fallback.LineStroke);
    
    return new GuisePlane(colourX, colourY, colourL, strokeAx, strokeL);
    }
  }
}
