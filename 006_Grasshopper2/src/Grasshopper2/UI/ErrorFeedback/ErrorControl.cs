/*
 * Base for every row in an error frame: it sets the width to 450 and the height to the subclass's
 * IdealHeight, and stores the colours and fonts. On each draw it clears to the background colour,
 * then hands the full control rectangle to DrawContent.
 */
using Eto.Drawing;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;


namespace Grasshopper2.UI.ErrorFeedback;

internal abstract class ErrorControl : FlexControl
{
  public const int DefaultWidth = 450;
  public const int DefaultPadding = 4;
  public const int DefaultHeight = 24;

  public ErrorControl(Color back, Color fore)
  {
    // The alpha is forced to 1, so rows always paint opaque whatever alpha the given colour had.
    BackColour = back.WithA(1);
    ForeColour = fore;
    BoldFont = OsFonts.Bold();
    BodyFont = OsFonts.Label();
    Height = IdealHeight;
    Width = DefaultWidth;
    Draw += DrawHandler;
  }

  #region Properties
  public Color BackColour { get; }
  public Color ForeColour { get; }

  protected global::Eto.Drawing.Font BoldFont { get; }

  protected global::Eto.Drawing.Font BodyFont { get; }

  public abstract int IdealHeight { get; }
  #endregion
  #region Methods

  private void DrawHandler(object sender, ControlDrawEventArgs e)
  {
    e.Graphics.Control.Clear(BackColour);
    DrawContent(e.Graphics, new RectangleF(0, 0, Width, Height));
  }

  protected abstract void DrawContent(ControlGraphics graphics, RectangleF bounds);

  #endregion
}
