/*
 * Draws a prepared point set in the wire pass and draws nothing in the face pass. The standard
 * points attributes are always passed. The selected points attributes are passed only while the
 * founding object is selected; otherwise an empty attribute set goes in their place.
 */
using System;
using Grasshopper2.Doc;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper2.Display;

sealed class PointDisplayCache : DisplayCache
{
  private readonly DisplayPointSet _points;

  public PointDisplayCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayPointSet points) :
    base(obj, solution, clipping)
  {
    _points = points;
  }

  public override bool HasFaces => false;
  public override bool HasWires => true;

  internal override void DrawWiresInternal(DisplayPipeline pipeline, Guises guises)
  {
    var standard = guises.Standard.Points.Attributes;
    var selected = emptyAttributes;

    if (Object.FoundingObject.Selected)
      selected = guises.Selected.Points.Attributes;

    pipeline.DrawPoints(_points, standard, selected);
  }

  internal override void DrawFacesInternal(DisplayPipeline pipeline, Guises guises)
  {
  }

  /// <summary>
  /// Created once and shared by every instance, so drawing an unselected object allocates no
  /// attributes.
  /// </summary>
  private static readonly DisplayPointAttributes emptyAttributes = new();
}
