/*
 * Base for every row in an error frame. It fixes the colours and fonts and sizes the row to its
 * ideal height and the default width. On each draw it clears to the background, then asks the
 * subclass to paint its content over the full row.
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
  internal abstract class ErrorControl : FlexControl
  {
    public const int DefaultWidth = 450;
    public const int DefaultPadding = 4;
    public const int DefaultHeight = 24;


    public abstract int IdealHeight { get; }

    protected abstract void DrawContent(ControlGraphics graphics, RectangleF bounds);


    #region properties
    public Color BackColour { get; }
    public Color ForeColour { get; }

    protected Font BoldFont { get; }
    protected Font BodyFont { get; }
    #endregion

    
    #region construction
    public ErrorControl(Color back, Color fore)
    {
      // The background is forced fully opaque because Clear paints it over the whole row.
      BackColour = back.WithA(1f);
      ForeColour = fore;
      
      BoldFont = SystemFonts.Bold(12);
      BodyFont = SystemFonts.Label(12);

      Height = IdealHeight;
      Width = DefaultWidth;
      
      Draw += DrawHandler;
    }
    #endregion


    #region handlers
    private void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      e.Graphics.Control.Clear(BackColour);
      DrawContent(e.Graphics, new RectangleF(0f, 0f, Width, Height));
    }
    #endregion
  }
}
