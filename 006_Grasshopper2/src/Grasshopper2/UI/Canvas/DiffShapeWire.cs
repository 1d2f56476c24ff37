/*
 * Highlights a connection that exists in only one of the compared documents. Its source and target
 * parameters are looked up in that document. The source outlet and target inlet are mapped to
 * control coordinates and joined by a wire curve, which is drawn over a shadow and measured
 * against the pointer.
 */
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using Context = Grasshopper2.Eto.Drawing.Context;

namespace Grasshopper2.UI.Canvas;

internal sealed class DiffShapeWire : DiffShape<WireDifference> {
  public DiffShapeWire(DiffCanvas canvas, WireDifference diff) : base(diff) { }

  static string N(DiffCanvas canvas, WireDifference diff) {
    return diff.Doc == WhichDoc.A ? "Missing in B" : "Missing in A";
  }
  static string I(DiffCanvas canvas, WireDifference diff) {
    return $"This wire only exists in the '{diff.Doc}' document.";
  }

  (IParameter?, IParameter?) GetObjects(DiffCanvas canvas) {
    IParameter? source, target;
    if (Difference.Doc == WhichDoc.A) {
      source = canvas.DocumentA.Objects.FindParameter(Difference.Wire.Source);
      target = canvas.DocumentA.Objects.FindParameter(Difference.Wire.Target);
    } else {
      source = canvas.DocumentB.Objects.FindParameter(Difference.Wire.Source);
      target = canvas.DocumentB.Objects.FindParameter(Difference.Wire.Target);
    }
    if (source == null || target == null) {
      return (null, null);
    }
    return (source, target);
  }
  WireShape? GetCurve(DiffCanvas canvas) {
    var (source, target) = GetObjects(canvas);
    if (source == null) {
      return null;
    }
    var point1 = ((IParameterAttributes)source.Attributes).Outlet;
    // The target is not null-checked here because GetObjects returns a non-null source only
    // together with a non-null target.
    var point2 = ((IParameterAttributes)target!.Attributes).Inlet;
    point1 = canvas.Map(point1, CoordinateSystem.Content, CoordinateSystem.Control);
    point2 = canvas.Map(point2, CoordinateSystem.Content, CoordinateSystem.Control);
    return WireShape.Create(point1, point2);
  }

  public override float DistanceTo(DiffCanvas canvas, PointF locus) {
    var shape = GetCurve(canvas);
    if (shape == null) {
      return float.PositiveInfinity;
    }
    var d = shape.DistanceTo(locus);
    // Only points within ten control units of the curve count as near; farther points get infinite
    // distance.
    if (d > 10) {
      return float.PositiveInfinity;
    }
    return d;
  }
  public override void Draw(DiffCanvas canvas, Context context) {
    var shape = GetCurve(canvas);
    if (shape == null) {
      return;
    }
    // Shadow pens are drawn before the document's pens so the coloured stroke lies on top.
    foreach (var shadow in ShadowPens(4)) {
      shape.Draw(context.Graphics, shadow);
    }
    foreach (var shapePen in ShapePens(Difference.Doc, 4)) {
      shape.Draw(context.Graphics, shapePen);
    }
  }

  public override void ShowTooltip(DiffCanvas canvas) {
    // Unlike the modifier and object tooltips, this one has no detail rows and uses a fixed
    // connection icon.
    Frame.Show(StandardIcons.Parameters.Connection, "Unmatched Connection", $"This wire only exists in the '{Difference.Doc}' document.", false, false);
  }
}
