/*
 * Floating hint about arrow-key nudging, placed horizontally at the middle of the slider's grips.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.UI.Slider;

namespace Grasshopper2.UI.Canvas.Hints;

internal sealed class SliderArrowKeyHint : Hint<NumberSliderObject> {

  public SliderArrowKeyHint()
   : base("Move the slider¶incrementally with¶the arrow keys.",
          Kind.Floating) { }

  public override void Draw(Context context, Font font, Color colour, PointF point, NumberSliderObject obj) {

    // Position hint at the middle of the grip's axis.
    var rightGrip = obj.InternalSlider.Bounds.Right;
    var leftGrip = obj.InternalSlider.Bounds.Left;
    foreach (var grip in obj.InternalSlider.Layout.Grips) {
      // rightGrip ends at the smallest grip X and leftGrip at the largest. For bounds 0..100 and
      // grips at 30 and 70, X is 50. With no grips, the hint sits at the centre of the bounds.
      rightGrip = Math.Min(rightGrip, grip.Locus.X);
      leftGrip = Math.Max(leftGrip, grip.Locus.X);
    }
    point.X = rightGrip / 2f + leftGrip / 2f;

    base.Draw(context, font, colour, point, obj);
  }
}
