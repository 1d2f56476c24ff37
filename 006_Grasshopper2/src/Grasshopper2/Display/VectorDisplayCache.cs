/*
 * Draws a fixed set of vectors as arrows in the wire pass. Each vector uses its own width and
 * colour when it has them, and the standard curve guise otherwise; while the owning object is
 * selected, the selected guise overrides both.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper2.Display;

sealed class VectorDisplayCache : DisplayCache
{
  readonly DisplayVector[] _vectors;

  public VectorDisplayCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayVector[] vectors)
    : base(obj, solution, clipping)
  {
    // Keeps the caller's array reference rather than a copy.
    _vectors = vectors;
  }

  public override bool HasFaces => false;
  public override bool HasWires => true;

  internal override void DrawWiresInternal(DisplayPipeline pipeline, Guises guises)
  {
    if (Object.FoundingObject.Selected)
      DrawWiresSelected(pipeline, guises);
    else
      DrawWiresStandard(pipeline, guises);
  }

  void DrawWiresStandard(DisplayPipeline pipeline, Guises guises)
  {
    var standardCurveGuise = guises.Standard.FindAppropriateGuise(CurveKind.Curve);
    // One ArrowContext is shared by ref across all the vectors drawn in this pass.
    var ctx = new ArrowContext(pipeline);

    foreach (var vector in _vectors)
    {
      // The default stroke is one pixel thinner than the guise's curve stroke but at least 1, e.g.
      // 3 gives 2 and 1 stays 1; the result is then scaled by _pixelScale.
      float vectorStroke = vector.HasWidth ? vector.Width : Math.Max(1, standardCurveGuise.Stroke - 1);
      var vectorColour = vector.HasColour ? vector.Colour : standardCurveGuise.Colour.ToGdi();
      DisplayVector.Draw(pipeline, vector.Axis, vectorColour, vectorStroke * _pixelScale, vector.Style, ref ctx);
    }
  }

  void DrawWiresSelected(DisplayPipeline pipeline, Guises guises)
  {
    var standardCurveGuise = guises.Standard.FindAppropriateGuise(CurveKind.Curve);
    var selectedCurveGuise = guises.Selected.FindAppropriateGuise(CurveKind.Curve);
    var ctx = new ArrowContext(pipeline);

    foreach (var vector in _vectors)
    {
      float vectorStroke = vector.HasWidth ? vector.Width : Math.Max(1, standardCurveGuise.Stroke - 1);
      var vectorColour = vector.HasColour ? vector.Colour : standardCurveGuise.Colour.ToGdi();

      if (selectedCurveGuise.HasColour)
        vectorColour = selectedCurveGuise.Colour.ToGdi();

      // The selected guise's stroke and colour replace even explicit per-vector values.
      if (selectedCurveGuise.HasStroke)
        vectorStroke = selectedCurveGuise.Stroke;

      DisplayVector.Draw(pipeline, vector.Axis, vectorColour, vectorStroke * _pixelScale, vector.Style, ref ctx);
    }
  }

  internal override void DrawFacesInternal(DisplayPipeline pipeline, Guises guises)
  {
  }
}
