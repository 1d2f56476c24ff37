using System;
using Drawing = Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Canvas;

///<summary>Model Object sitting on the Canvas that can draw differences.</summary>
interface IDiffShape {
  /// <summary>
  /// The difference that this shape shows on the diff canvas.
  /// </summary>
  Difference Difference { get; }
  void ShowTooltip(DiffCanvas canvas);
  /// <summary>
  /// Used to pick the shape nearest to the cursor on the diff canvas, for example when choosing
  /// which tooltip to show.
  /// </summary>
  float DistanceTo(DiffCanvas canvas, Drawing.PointF locus);
  void Draw(DiffCanvas canvas, Context context);
}
