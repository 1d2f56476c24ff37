/*
 * Draws batches of points as small round pips in the wire pass and draws nothing in the face pass.
 * Each batch gets one colour, picked at draw time in this order: the selected points colour if the
 * founding object is selected and the selected guise sets a colour, then the batch's own colour,
 * then the standard points colour.
 */
using System;
using System.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Runtime.InteropWrappers;

namespace Grasshopper2.Display;

sealed class PipDisplayCache : DisplayCache
{
  private const float PipDiameter = 1.5f;
  private const PointStyle PipStyle = PointStyle.RoundSimple;
  private readonly PipBatch[] _batches;

  public PipDisplayCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping, PipBatch[] batches) :
    base(obj, solution, clipping)
  {
    _batches = batches;
  }

  public override bool HasFaces => false;
  public override bool HasWires => true;

  internal override void DrawWiresInternal(DisplayPipeline pipeline, Guises guises)
  {
    var selectedGuise = guises.Selected.Points;
    var overrideColour = (Object.FoundingObject.Selected && selectedGuise.HasColour)
      ? (global::Eto.Drawing.Color?)selectedGuise.Colour
      : null;

    var standardColour = guises.Standard.Points.Colour;
    for (var i = 0; i < _batches.Length; i++)
    {
      var batch = _batches[i];
      // For example, an unselected object whose batch has no colour falls through to the standard
      // points colour.
      var col = (overrideColour ?? batch.Colour ?? standardColour).ToGdi();

      // Both colour arguments get the chosen colour, so each pip's outline matches its fill.
      pipeline.DrawPoints(batch.Points, PipStyle, col, col,
        PipDiameter, 0f, 0f, 0f, true, true);
    }
  }

  internal override void DrawFacesInternal(DisplayPipeline pipeline, Guises guises)
  {
  }
}
