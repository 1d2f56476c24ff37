/*
 * Draws each display plane as axes and grid lines in the wire pass and draws nothing in the face
 * pass. Whether the founding object is selected decides which of two paths runs. The standard path
 * takes colours and strokes from the standard plane guise. The selected path starts from those
 * same values and then replaces each one that the selected guise sets. In both paths a colour set
 * on the plane itself takes the place of the standard guise colour. Stroke widths are guise values
 * multiplied by the pixel scale.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper2.Display;

sealed class PlaneDisplayCache : DisplayCache
{
  private readonly DisplayPlane[] _planes;

  public PlaneDisplayCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayPlane[] planes) :
    base(obj, solution, clipping)
  {
    _planes = planes;
  }

  public override bool HasFaces => false;
  public override bool HasWires => true;

  internal override void DrawWiresInternal(DisplayPipeline pipeline, Guises guises)
  {
    // Selection is checked once per draw, so every plane in the cache uses the same path.
    if (Object.FoundingObject.Selected)
      DrawWiresSelected(pipeline, guises);
    else
      DrawWiresStandard(pipeline, guises);
  }

  private void DrawWiresStandard(DisplayPipeline pipeline, Guises guises)
  {
    var guisePlane = guises.Standard.Planes;

    var pixelScale = _pixelScale;
    // Both scales follow the pixel scale, so a pixel scale of 2 gives 40 and 200 for every plane.
    var scaleU = pixelScale * 20.0f;
    var scaleV = pixelScale * 100.0f;

    for (var i = 0; i < _planes.Length; i++)
    {
      var dispPlane = _planes[i];

      var lineAlpha = 1d;

      var xColour = dispPlane.HasXAxisColour ? dispPlane.XAxisColour : guisePlane.ColourXAxis.ToGdi();
      var yColour = dispPlane.HasYAxisColour ? dispPlane.YAxisColour : guisePlane.ColourYAxis.ToGdi();
      var lineColour = dispPlane.HasLineColour ? dispPlane.LineColour : guisePlane.ColourLines.ToGdi();
      var lineCount = dispPlane.LineCount;

      var xUnitColour = xColour;
      var yUnitColour = yColour;
      // The cast truncates, so an axis stroke of 1.5 at pixel scale 1 becomes 1, not 2.
      var xUnitStroke = (int) (guisePlane.AxisStroke * pixelScale);
      // One axis stroke serves both axes, so the X and Y axes are always drawn at the same width.
      var yUnitStroke = xUnitStroke;
      var lineUnitStroke = (int) (guisePlane.LineStroke * pixelScale);

      pipeline.DrawPlane(dispPlane.Plane, lineAlpha, scaleU, scaleV, 
        xUnitColour, xUnitStroke, yUnitColour, yUnitStroke, lineColour, lineUnitStroke, lineCount);
    }
  }

  private void DrawWiresSelected(DisplayPipeline pipeline, Guises guises)
  {
    var appearance = guises.Standard.Planes;
    var selected = guises.Selected.Planes;

    var pixelScale = _pixelScale;
    var scaleU = pixelScale * 20.0f;
    var scaleV = pixelScale * 100.0f;

    for (var i = 0; i < _planes.Length; i++)
    {
      var dispPlane = _planes[i];

      var lineAlpha = 1d;

      var xColour = dispPlane.HasXAxisColour ? dispPlane.XAxisColour : appearance.ColourXAxis.ToGdi();
      var yColour = dispPlane.HasYAxisColour ? dispPlane.YAxisColour : appearance.ColourYAxis.ToGdi();
      var lineColour = dispPlane.HasLineColour ? dispPlane.LineColour : appearance.ColourLines.ToGdi();
      var lineCount = dispPlane.LineCount;

      var xUnitColour = xColour;
      var yUnitColour = yColour;
      var xUnitStroke = (int) (appearance.AxisStroke * pixelScale);
      var yUnitStroke = xUnitStroke;
      var lineUnitStroke = (int) (appearance.LineStroke * pixelScale);

      // These overrides run after the plane's own colours were read, so a selected-guise colour
      // wins even over a colour set on the plane itself.
      if (selected.HasXAxisColour)
        xUnitColour = selected.ColourXAxis.ToGdi();

      if (selected.HasYAxisColour)
        yUnitColour = selected.ColourYAxis.ToGdi();

      if (selected.HasLinesColour)
        lineColour = selected.ColourLines.ToGdi();

      // The selected axis stroke is applied to both axes together, keeping them at equal width as
      // in the standard path.
      if (selected.HasAxisStroke)
      {
        xUnitStroke = (int) (selected.AxisStroke * pixelScale);
        yUnitStroke = xUnitStroke;
      }

      // The selected line stroke is scaled and truncated the same way as the standard one.
      if (selected.HasLineStroke)
        lineUnitStroke = (int) (selected.LineStroke * pixelScale);

      pipeline.DrawPlane(dispPlane.Plane, lineAlpha, scaleU, scaleV,
        xUnitColour, xUnitStroke, yUnitColour, yUnitStroke, lineColour, lineUnitStroke, lineCount);
    }
  }

  internal override void DrawFacesInternal(DisplayPipeline pipeline, Guises guises)
  {
  }
}
