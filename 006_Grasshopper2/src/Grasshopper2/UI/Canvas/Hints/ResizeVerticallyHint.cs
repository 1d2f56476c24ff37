/*
 * Floating hint about the vertical resize grips. It applies only when the attributes report
 * AllowVerticalResize as true, and it is drawn 8 units inside the right edge of the bounds.
 */
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;

namespace Grasshopper2.UI.Canvas.Hints;

internal sealed class ResizeVerticallyHint : Hint<IParameter> {

  public ResizeVerticallyHint()
   : base("Click and drag the top or¶bottom grip to vertically¶resize this object.", Kind.Floating) { }

  public override bool Applies(IParameter obj) {

    try {

      // A missing member or a value that is not a bool throws, and the hint is then treated as not
      // applying.
      dynamic attrs = obj.Attributes;
      return attrs.AllowVerticalResize;

    } catch {

      return false;
    }
  }

  public override void Draw(Context context, Font font, Color colour, PointF point, IParameter obj) {
    point.X = obj.Attributes.Bounds.Right - 8f;
    base.Draw(context, font, colour, point, obj);
  }
}
