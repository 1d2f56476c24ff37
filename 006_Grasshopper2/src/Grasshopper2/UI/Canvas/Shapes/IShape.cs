/*
 * Canvas shape contract: the shape is storable, reports bounds and hit tests under a given Style,
 * and returns an IShape from dragging grips or translating.
 */
using Eto.Drawing;

namespace Grasshopper2.UI.Canvas.Shapes;

///<summary>Shape drawn on the canvas.</summary>
public interface IShape : GrasshopperIO.IStorable {
  Nomen Nomen { get; }
  RectangleF Bounds(Style style);
  Grip[] Grips { get; }
  IShape DragGrips(Grip[] grips);
  IShape Translate(float dx, float dy);
  bool Coincident(PointF location, Style style);
  void DrawShape(Graphics graphics, Color background, Style style);
}
