using System;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Drawing = Eto.Drawing;

namespace Grasshopper2.UI.Canvas;

///<summary>Model Object sitting on the Canvas that can draw text.</summary>
public interface IHint {
  /// <summary>
  /// Space taken up by the drawn text in canvas coordinates. Callers can use it for hit tests and
  /// to stop hints overlapping.
  /// </summary>
  Drawing.RectangleF TextBounds { get; }
  Canvas Canvas { get; set; }
  /// <summary>
  /// Draw should only be called for objects for which this returns true.
  /// </summary>
  bool Applies(IDocumentObject obj);
  void Draw(Grasshopper2.Eto.Drawing.Context context,
            Drawing.Font font,
            Drawing.Color colour,
            Drawing.PointF point,
            IDocumentObject obj);
}
