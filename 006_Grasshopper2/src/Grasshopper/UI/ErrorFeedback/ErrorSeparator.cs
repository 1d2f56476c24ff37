/*
 * A 5-pixel row with nothing drawn on top, so it shows only the base class's opaque fill in the
 * system control-text colour. It divides the labels from the action buttons.
 */
using System.Drawing.Design;

using Grasshopper;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;

using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;

namespace Grasshopper.UI.ErrorFeedback
{
  internal sealed class ErrorSeparator : ErrorControl
  {
    #region properties
    public override int IdealHeight => 5;
    #endregion


    #region construction
    public ErrorSeparator()
      : base(SystemColors.ControlText, SystemColors.ControlText)
    { }
    #endregion


    #region handlers
    protected override void DrawContent(ControlGraphics graphics, RectangleF bounds)
    { }
    #endregion
  }
}
