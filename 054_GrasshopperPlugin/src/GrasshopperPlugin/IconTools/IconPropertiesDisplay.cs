/*
 * Draws a crimson guide frame over the active document's icon area, which spans x from 0 to the
 * icon width and y from 0 down to minus the icon height. The frame has pixel ticks, dashed inset
 * lines, corner markers and index labels. Width and height are cached from IconDocument and
 * refreshed when the overlay is enabled, when the DocumentStringsUpdated event fires, and lazily
 * during the bounding-box pass while nothing is cached. Setting Enabled hooks the display
 * pipeline's bounding-box and pre-draw events, so the frame both enlarges the view extents and is
 * drawn before the scene's objects.
 */
using System;

using Grasshopper2.Extensions;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;

namespace GrasshopperPlugin.IconTools {
  /// <summary>
  /// Holds a live cache of icon properties, for the purposes of rendering that display.
  /// </summary>
  internal sealed class IconPropertiesDisplay {
    /// <summary>
    /// _cached records whether the last Reevaluate found icon keys; otherwise _width and _height
    /// stay 0, which stops all drawing.
    /// </summary>
    private bool _enabled;
    private bool _cached;
    private int _width;
    private int _height;

    public IconPropertiesDisplay() {
      // This handler stays subscribed regardless of Enabled, so the cache follows string changes
      // even while the overlay is hidden.
      IconDocument.DocumentStringsUpdated += DocumentStringsUpdated;
    }

    public bool Enabled {
      get { return _enabled; }
      set {
        if (_enabled == value) return;
        _enabled = value;
        // Handlers are removed first in every case, so repeated toggling can't leave a duplicate
        // subscription.
        DisplayPipeline.PreDrawObjects -= DisplayPipelineOnPreDrawObjects;
        DisplayPipeline.CalculateBoundingBox -= DisplayPipelineOnCalculateBoundingBox;
        if (_enabled) {
          DisplayPipeline.PreDrawObjects += DisplayPipelineOnPreDrawObjects;
          DisplayPipeline.CalculateBoundingBox += DisplayPipelineOnCalculateBoundingBox;
          Reevaluate();
        }
        // Redraws so that the overlay appears or disappears at once.
        RhinoDoc.ActiveDoc?.RedrawAndReturnImmediately();
      }
    }

    /// <summary>
    /// Queries the active document and caches the properties of the icon, if the icon is present.
    /// </summary>
    public void Reevaluate() {
      // Reads from whichever document is active at the time, not from the document that raised the
      // event.
      var doc = RhinoDoc.ActiveDoc;
      if (doc == null || !IconDocument.HasIconData(doc)) {
        _cached = false;
        _width = 0;
        _height = 0;
      } else {
        _cached = true;
        _width = IconDocument.IconWidth(doc);
        _height = IconDocument.IconHeight(doc);
      }
    }

    private void DocumentStringsUpdated(object sender, EventArgs eventArgs) {
      Reevaluate();
      RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
    }

    private void DisplayPipelineOnCalculateBoundingBox(object sender, CalculateBoundingBoxEventArgs e) {
      // Retries the query when the last one found no icon data, for example after a document with
      // icon keys becomes active.
      if (!_cached) Reevaluate();
      if (!_cached) return;
      if (_width <= 0 || _height <= 0) return;
      // Covers the frame with z from -1 to 1, then adds a margin of 2 for the markers and labels;
      // a 24×24 icon gives (-2,-26,-3) to (26,2,3).
      var bb = new BoundingBox(0, -_height, -1, _width, 0, 1);
      bb.Inflate(2);
      e.IncludeBoundingBox(bb);
    }

    private void DisplayPipelineOnPreDrawObjects(object sender, DrawEventArgs e) {
      if (_width <= 0 || _height <= 0) return;

      // s is 1 when the camera looks straight along Z and 0 for a view lying in the XY plane;
      // nearly edge-on views, below 0.2, draw nothing.
      var s = Math.Abs(e.Viewport.CameraDirection.Z);
      if (s < 0.2) return;

      var colour = System.Drawing.Color.Crimson;

      if (s < 0.5) {
        // Fades alpha linearly between 0.2 and 0.5, so s = 0.35 gives opacity 0.5.
        var opacity = (float) (s - 0.2f) / (0.5f - 0.2f);
        opacity = opacity.Clip(0, 1);
        colour = colour.ToEto().WithA(opacity).ToGdi();
      }

      // Tick marks reach a quarter unit inward from each edge; y goes negative because rows grow
      // downward.
      double x0 = 0;
      double x1 = x0 + 0.25;
      double x4 = _width;
      double x3 = x4 - 0.25;
      double y0 = 0;
      double y1 = y0 - 0.25;
      double y4 = -_height;
      double y3 = y4 + 0.25;

      // Draws one tick per interior pixel boundary on each edge and skips the corners, so a width
      // of 24 gives 23 ticks on the top and 23 on the bottom.
      for (int x = 1; x < _width; x++) {
        e.Display.DrawLineNoClip(new Point3d(x, y0, 0), new Point3d(x, y1, 0), colour, 2);
        e.Display.DrawLineNoClip(new Point3d(x, y3, 0), new Point3d(x, y4, 0), colour, 2);
      }
      for (int y = -1; y > -_height; y--) {
        e.Display.DrawLineNoClip(new Point3d(x0, y, 0), new Point3d(x1, y, 0), colour, 2);
        e.Display.DrawLineNoClip(new Point3d(x3, y, 0), new Point3d(x4, y, 0), colour, 2);
      }

      // Corner(0) is (0,-height), Corner(1) is (width,-height), Corner(2) is (width,0) and
      // Corner(3) is (0,0).
      var rec = new Rectangle3d(Plane.WorldXY, new Interval(0, _width), new Interval(-_height, 0));

      // Boundary lines
      e.Display.DrawLineNoClip(rec.Corner(0), rec.Corner(1), colour, 2);
      e.Display.DrawLineNoClip(rec.Corner(1), rec.Corner(2), colour, 2);
      e.Display.DrawLineNoClip(rec.Corner(2), rec.Corner(3), colour, 2);
      e.Display.DrawLineNoClip(rec.Corner(3), rec.Corner(0), colour, 2);

      // Centre lines
      var c0 = rec.Corner(0) + new Vector3d(2, 2, 0);
      // c0 to c3 each sit 2 units inside their matching corner.
      var c1 = rec.Corner(1) + new Vector3d(-2, 2, 0);
      var c2 = rec.Corner(2) + new Vector3d(-2, -2, 0);
      var c3 = rec.Corner(3) + new Vector3d(2, -2, 0);
      // Draws the four sides of the inset rectangle, then its two diagonals.
      DrawDashedLine(e.Display, c0, c1, colour);
      DrawDashedLine(e.Display, c1, c2, colour);
      DrawDashedLine(e.Display, c2, c3, colour);
      DrawDashedLine(e.Display, c3, c0, colour);
      DrawDashedLine(e.Display, c0, c2, colour);
      DrawDashedLine(e.Display, c1, c3, colour);

      // Markers
      DrawMarker(e, rec.PointAt(0, 0) + new Vector3d(-0.5, -0.5, 0), colour);
      // Together with the call above, these place a marker half a unit diagonally outside each of
      // the four corners.
      DrawMarker(e, rec.PointAt(0, 1) + new Vector3d(-0.5, 0.5, 0), colour);
      DrawMarker(e, rec.PointAt(1, 1) + new Vector3d(0.5, 0.5, 0), colour);
      DrawMarker(e, rec.PointAt(1, 0) + new Vector3d(0.5, -0.5, 0), colour);

      // Dimensions
      DrawText(e, rec.PointAt(0.5, 1) + 0.5 * Vector3d.YAxis, $"Size: {_width}×{_height}", colour);
      // Labels count pixels from 0 and sit on pixel middles: "0" left of the first row and above
      // the first column, width-1 above the last column, and height-1 beside the last row.
      DrawText(e, new Point3d(-0.5, -0.5, 0), $"0", colour);
      DrawText(e, new Point3d(0.5, 0.5, 0), $"0", colour);
      DrawText(e, new Point3d(_width - 0.5, 0.5, 0), $"{_width - 1}", colour);
      DrawText(e, new Point3d(-0.5, -_height + 0.5, 0), $"{_height - 1}", colour);
    }

    private static void DrawMarker(DrawEventArgs e, Point3d centre, System.Drawing.Color colour) {
      e.Display.DrawCircle(new Circle(centre, 0.25), colour, 1);
      e.Display.DrawLine(centre - 0.4 * Vector3d.XAxis, centre + 0.4 * Vector3d.XAxis, colour, 1);
      e.Display.DrawLine(centre - 0.4 * Vector3d.YAxis, centre + 0.4 * Vector3d.YAxis, colour, 1);
    }

    private static void DrawText(DrawEventArgs e, Point3d centre, string text, System.Drawing.Color colour) {
      // Text is 0.3 high; the plane origin moves back by half the text's extents so the label
      // centres on the given point.
      var t3d = new Text3d(text, Plane.WorldXY, 0.3);
      var actualBound = t3d.BoundingBox;
      centre = new Point3d(centre.X - 0.5 * actualBound.Diagonal.X, centre.Y - 0.5 * actualBound.Diagonal.Y, 0);
      t3d.TextPlane = new Plane(centre, Vector3d.XAxis, Vector3d.YAxis);
      e.Display.Draw3dText(t3d, colour);
    }
    private static void DrawDashedLine(DisplayPipeline dp, Point3d a, Point3d b, System.Drawing.Color colour) {
      double d = a.DistanceTo(b);
      // Splits the line into an odd number of equal segments, about four per unit, and draws only
      // the even-indexed ones so both ends get a dash: d = 20 gives 81 segments of about 0.247 and
      // 41 dashes, while d under 0.5 gives one solid segment.
      var n2 = (int) Math.Floor(2 * d) * 2 + 1;
      var u = b - a;
      u.Unitize();
      u *= d / n2;
      for (int i = 0; i < n2; i++) {
        if (i % 2 != 0) continue;
        dp.DrawLineNoClip(a + i * u, a + (i + 1) * u, colour, 1);
      }
    }
  }
}
