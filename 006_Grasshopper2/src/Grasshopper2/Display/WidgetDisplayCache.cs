/*
 * Draws each widget's SubD shape as shaded faces with no wires, in the standard curve colour, or
 * the selected one when the founding object is selected. The material is black except for its
 * emission colour. Each shape is mapped from world XY onto its orientation plane and scaled by
 * widget.Scale over the viewport's pixels-per-unit at its origin, so its on-screen size stays
 * fixed as the view zooms.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Doc;
using Rhino.Display;
using Rhino.Geometry;
using Grasshopper2.Extensions;

namespace Grasshopper2.Display
{
  internal sealed class WidgetDisplayCache : DisplayCache
  {
    public WidgetDisplayCache(IDocumentObject obj, SolutionId solution, BoundingBox clipping, DisplayWidget[] widgets) : base(obj, solution, clipping)
    {
      _widgets = widgets;
    }

    readonly DisplayWidget[] _widgets;

    public override bool HasFaces => true;
    public override bool HasWires => false;

    internal override void DrawWiresInternal(DisplayPipeline pipeline, Guises guises) { }

    internal override void DrawFacesInternal(DisplayPipeline pipeline, Guises guises)
    {
      if (FacesHidden) return;

      var colour = guises.Standard.Curves.Colour;
      if (Object.FoundingObject.Selected) colour = guises.Selected.Curves.Colour;

      var mat = new DisplayMaterial(System.Drawing.Color.Black, System.Drawing.Color.Black, System.Drawing.Color.Black, colour.ToGdi(), 0.0, 0.0);

      foreach (var widget in _widgets)
      {
        pipeline.Viewport.GetWorldToScreenScale(widget.Orientation.Origin, out var screenScale);
        var xform = Transform.PlaneToPlane(Plane.WorldXY, widget.Orientation) * Transform.Scale(Point3d.Origin, widget.Scale / screenScale);

        // The model transform is popped in finally, so a failing draw call cannot leave the
        // pipeline transformed for later drawing.
        pipeline.PushModelTransform(xform);
        try
        {
          pipeline.DrawSubDShaded(widget._shape, mat);
        }
        finally { pipeline.PopModelTransform(); }
      }
    }
  }
}
