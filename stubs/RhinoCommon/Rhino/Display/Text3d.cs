// Stand-in for the host SDK: Rhino.Display.Text3d, text placed on a plane for drawing.
using System;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
  public class Text3d : IDisposable
  {
    public Text3d(string text) : this(text, Plane.WorldXY, 1.0) { }

    public Text3d(string text, Plane plane, double height)
    {
      Text = text;
      TextPlane = plane;
      Height = height;
    }

    public string Text { get; set; }
    public Plane TextPlane { get; set; }
    public double Height { get; set; }
    public string FontFace { get; set; } = "Arial";
    public bool Bold { get; set; }
    public bool Italic { get; set; }
    public TextHorizontalAlignment HorizontalAlignment { get; set; }
    public TextVerticalAlignment VerticalAlignment { get; set; }

    /// <summary>Approximate extent: 0.6 of the height per character, on the text plane.</summary>
    public BoundingBox BoundingBox
    {
      get
      {
        double w = 0.6 * Height * (Text ?? string.Empty).Length;
        return new BoundingBox(new[] { TextPlane.PointAt(0, 0), TextPlane.PointAt(w, Height) });
      }
    }

    public void Dispose() { }
  }
}
