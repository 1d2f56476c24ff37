/*
 * Adds a progress bar to the canvas drawing of a Grasshopper component. ShowProgress stores a
 * fraction and a message, expires the owner's display and runs one UI iteration so the redraw can
 * be processed at once. Render draws the normal component, then draws the bar on the objects
 * channel only while progress lies strictly between 0 and 1. At normal zoom the bar sits under the
 * component. Below 0.9 zoom it runs along the canvas bottom in screen coordinates.
 */
#nullable disable
using System;
using System.Drawing.Drawing2D;

using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

using RhinoCodePlatform.GH.Context;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Attributes
{
  public abstract class GH_ScriptComponentAttributes<TComponent> : GH_ComponentAttributes
    , IScriptAttribute
    where TComponent : GH_Component
  {
    protected readonly TComponent m_owner;

    /// <summary>
    /// Cached visibility, refreshed only when ShowProgress sees a change.
    /// </summary>
    protected bool m_hasprogress;
    protected double m_progress;
    protected string m_progressMessage = string.Empty;

    /// <summary>
    /// The dark color fills the bar background and also draws the message text.
    /// </summary>
    protected static readonly System.Drawing.Color s_pbarBgColor = System.Drawing.Color.FromArgb(50, 77, 0);
    protected static readonly System.Drawing.Color s_pbarFgColor = System.Drawing.Color.FromArgb(140, 235, 0);
    protected static readonly bool s_centerProgress = false;

    public GH_ScriptComponentAttributes(TComponent owner) : base(owner) { m_owner = owner; }

    public virtual bool ShowProgress(float progress, string message)
    {
      // Calling Equals on message means a null message throws.
      var change = m_progress != progress || !message.Equals(m_progressMessage);
      if (change)
      {
        m_progress = progress;
        m_progressMessage = message;
        // Both 0 and 1 hide the bar, while 0.5 shows it.
        m_hasprogress = (m_progress > 0.0 && m_progress < 1.0);
        m_owner.OnDisplayExpired(true);
        Eto.Forms.Application.Instance?.RunIteration();
      }
      return change;
    }

    protected override void Render(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
    {
      base.Render(canvas, graphics, channel);
      RenderProgress(canvas, graphics, channel);
    }

    protected void RenderProgress(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
    {
      if (GH_CanvasChannel.Objects == channel && m_hasprogress)
      {
        DrawProgress(canvas, graphics, channel);
      }
    }

    protected void DrawProgress(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
    {
      // When zoomed out, the bar is laid out against the whole canvas, and the transform is reset
      // so the coordinates are in screen pixels.
      bool framed = canvas.Viewport.Zoom < 0.9f;
      System.Drawing.RectangleF bounds = framed ? canvas.Bounds : Bounds;
      System.Drawing.Drawing2D.Matrix transform = graphics.Transform;
      if (framed)
      {
        graphics.ResetTransform();
      }
      int radius = framed ? 4 : 2;
      int barHeight = framed ? 8 : 6;
      // A 1000 pixel canvas gives a 700 pixel bar starting 150 from the left. A canvas narrower
      // than 400 makes the bar under 100 pixels, so nothing is drawn.
      int barWidth = framed ? ((int)bounds.Width - 300) : (int)bounds.Width;
      if (framed && barWidth < 100) return;
      int bx = framed ? (int)bounds.Left + 150 : (int)bounds.Left;
      // Framed bars sit 50 pixels above the canvas bottom. Otherwise the bar sits 4 pixels below
      // the component bounds.
      int by = framed ? (int)bounds.Bottom - 50 : (int)bounds.Bottom + 4;
      System.Drawing.Rectangle r_outer = new System.Drawing.Rectangle(bx, by, barWidth, barHeight);
      // The fill width scales with progress. A 200 pixel bar at 0.25 gives 50, and the inflate
      // step shrinks it to 48 by 4 at normal zoom.
      System.Drawing.Rectangle r_inner = new System.Drawing.Rectangle(bx, by, (int)(barWidth * m_progress), barHeight);
      r_inner.Inflate(-1, -1);
      using (GraphicsPath path_outer = CreateRoundedRectanglePath(r_outer, radius))
      using (GraphicsPath path_inner = CreateRoundedRectanglePath(r_inner, radius - 1))
      using (var brush_background = new System.Drawing.SolidBrush(s_pbarBgColor))
      using (var brush_foreground = new System.Drawing.SolidBrush(s_pbarFgColor))
      using (var brush_text = new System.Drawing.SolidBrush(s_pbarBgColor))
      using (var pen_text = new System.Drawing.Pen(brush_text, 1.0f))
      {
        graphics.FillPath(brush_background, path_outer);
        graphics.FillPath(brush_foreground, path_inner);
        if (!string.IsNullOrEmpty(m_progressMessage))
        {
          System.Drawing.Font txtfont = framed ? GH_FontServer.Standard : GH_FontServer.StandardAdjusted;
          System.Drawing.SizeF txtsize = graphics.MeasureString(m_progressMessage, txtfont);
          // Since s_centerProgress is false, the text always starts one pixel right of the bar.
          float txt_x = framed || !s_centerProgress ? bx + 1 : bx + (bounds.Width - txtsize.Width) / 2;
          // Framed text goes 5 pixels above the bar, and unframed text 4 pixels below it.
          float txt_y = framed ? (by - txtsize.Height - 5) : (by + barHeight + 4);
          graphics.DrawString(m_progressMessage, txtfont, brush_background, txt_x, txt_y);
        }
      }
      // Restores the transform saved before any reset, so later canvas drawing keeps the zoom and
      // pan.
      graphics.Transform = transform;
    }

    /// <summary>
    /// Adds arcs of diameter twice the radius at each corner, clockwise from top-left, and closing
    /// the figure joins them with straight edges. A radius of 2 uses 4 by 4 corner squares.
    /// </summary>
    protected static GraphicsPath CreateRoundedRectanglePath(System.Drawing.Rectangle rect, int cornerRadius)
    {
      GraphicsPath path = new GraphicsPath();
      int d = cornerRadius * 2;
      var sz = new System.Drawing.Size(d, d);
      var arc = new System.Drawing.Rectangle(rect.Location, sz);

      // top left
      path.AddArc(arc, 180, 90);
      // resize to top right
      arc.X = rect.Right - d;
      path.AddArc(arc, 270, 90);
      // resize to bottom right
      arc.Y = rect.Bottom - d;
      path.AddArc(arc, 0, 90);
      // resize to bottom left
      arc.X = rect.Left;
      path.AddArc(arc, 90, 90);
      // close path
      path.CloseFigure();
      return path;
    }
  }
}
