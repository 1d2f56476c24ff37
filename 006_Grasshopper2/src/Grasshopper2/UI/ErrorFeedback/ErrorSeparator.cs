/*
 * A blank ErrorControl with a fixed height of 5 pixels that uses the control-text colour for both
 * back and fore, and draws nothing.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.ErrorFeedback
{
  internal sealed class ErrorSeparator : ErrorControl
  {
    public ErrorSeparator() : base(SystemColors.ControlText, SystemColors.ControlText)
    {

    }

    public override int IdealHeight => 5;

    protected override void DrawContent(Flex.ControlGraphics graphics, RectangleF bounds)
    {

    }
  }
}
