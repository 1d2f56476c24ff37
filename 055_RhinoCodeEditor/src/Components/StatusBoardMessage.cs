/*
 * A status message canvas with its own layout, used when the message kind is ordered at or below
 * Error, an inspect command is set and the theme has an icon for it. That layout is a gradient
 * arrow shape, a right-aligned inspect icon, and text placed left of the arrow. Otherwise the base
 * drawing is used. While the pointer is away, a Pong animation drives the width of the colored
 * gutter. Entering the canvas drops the animation, and leaving restarts it and redraws the board.
 * A press inside the icon hitbox is swallowed on mouse down and runs the inspect command on mouse
 * up.
 */
using System;
using System.Threading;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;

using DrawingColor = Eto.Drawing.Color;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;
using PictureProcessor = RhinoCodeEditor.UI.PictureProcessor;

namespace RhinoCodeEditor.Components
{
  public class StatusBoardMessage : ControlBoardActionMessage
  {
    protected const ulong ERROR_ANIM_DURATION = 200;

    protected readonly ICanvasBoard m_board;
    protected readonly MessageKind m_kind;
    /// <summary>
    /// Fixed at construction. Only kinds ordered at or below MessageKind.Error get the animation
    /// and the inspect layout.
    /// </summary>
    protected readonly bool m_canInspect;

    protected ICommand m_inspectCmd;
    protected Pong m_errorAnim;

    protected int m_spacing = 8;
    protected DrawingColor m_colorDark = Colors.Red;

    protected RectangleF m_inspectHitbox = RectangleF.Empty;

    public ICommand InspectCommand
    {
      get => m_inspectCmd;
      set
      {
        if (m_inspectCmd == value)
          return;

        m_inspectCmd = value;

        OnCommandChanged();
      }
    }

    /// <summary>
    /// False while m_errorAnim is null, which is the case for non-inspectable kinds and after the
    /// pointer enters.
    /// </summary>
    public override bool HasFrames => m_errorAnim?.HasSteps ?? false;

    public StatusBoardMessage(ICanvasBoard board, MessageKind kind, string message)
      : base(message)
    {
      m_board = board;
      m_kind = kind;
      m_canInspect = m_kind <= MessageKind.Error;
      m_errorAnim = m_canInspect ? new Pong(ERROR_ANIM_DURATION) : null;
    }

    public override void Draw(Graphics graphics, RectangleF bnds, Padding padding, Padding border)
    {
      // The hitbox comes from the previous draw and is empty on the first one, so the hover style
      // follows where the icon was last drawn.
      var inHitbox = m_hover && m_inspectHitbox.Contains(m_hoverPoint);

      var style = inHitbox ? IconStyle.Hover : IconStyle.Default;
      if (m_canInspect && m_inspectCmd != null && Theme.TryGetIcon(m_inspectCmd, out var icon, style, IconSize.Compact))
      {
        var bounds = (Rectangle)bnds;

        // Example with 24-pixel-high bounds: sourceWidth is 6 and size is 12. hpos is Right minus
        // padding.Right minus 24, 12 and 6, and the arrow starts targetWidth pixels right of hpos.
        var sourceWidth = Convert.ToInt32(bounds.Height / 4f);
        var targetWidth = sourceWidth;

        // Gutter highlight bar
        if (!m_hover)
        {
          // Play animation when not hovering
          var factor = m_errorAnim?.NextStep() ?? 0;
          // While hovering, targetWidth stays at sourceWidth. Otherwise it scales with the
          // animation factor, and it is 0 when there is no animation.
          targetWidth = Convert.ToInt32(sourceWidth * factor); // Scale up
        }

        // Right-align by padding
        int size = Convert.ToInt32(bounds.Height / 2f);
        int hpos = bounds.Right - padding.Right - bounds.Height - size - sourceWidth;
        int left = hpos + targetWidth;
        var topCurve = new Point(left, bounds.TopRight.Y);
        var midCurve = new Point(left + size, bounds.Y + size);
        var bottomCurve = new Point(left, bounds.BottomRight.Y);
        // The gradient runs from the message color at the top-left to the darker color at the
        // arrow's top point.
        using (var path = new GraphicsPath())
        using (var gradient = new LinearGradientBrush(m_color, m_colorDark, bounds.TopLeft, topCurve))
        {
          // Draw background
          graphics.FillRectangle(m_color, left, 0, bounds.Right - left, bounds.Height);

          // Draw polygon
          path.AddLine(bottomCurve, bounds.BottomLeft);
          path.AddLine(bounds.BottomLeft, bounds.TopLeft);
          path.AddLine(bounds.TopLeft, topCurve);
          path.AddLine(topCurve, midCurve);
          path.AddLine(midCurve, bottomCurve);
          // The path runs from the arrow's bottom to the bottom-left corner, up the left edge,
          // across to the arrow's top, out to its tip at mid-height and back down. The result is
          // the gradient-filled left area ending in a right-pointing arrow.
          graphics.FillPath(gradient, path);

          // Draw icon
          int vpos = Convert.ToInt32((bounds.Height - icon.Height) / 2f);
          int iconLeft = bounds.Right - padding.Right - icon.Width;
          // Pads the icon by 6 pixels on each side and spans the full height. Mouse down and up
          // both test against this rectangle.
          m_inspectHitbox = new RectangleF(iconLeft - 6, 0, icon.Width + 12, bounds.Height);
          graphics.DrawImage(icon, iconLeft, vpos);

          // Shows the inspect title while the pointer is over the icon, the dismiss command title
          // while it is elsewhere on the canvas if one is set, and the message text otherwise.
          var text = (m_hover && inHitbox && m_inspectCmd != null) ? m_inspectCmd.Title : (m_hover && m_command != null ? m_command.Title : m_text);

          var txtSize = (Size)graphics.MeasureString(m_font, text);
          // The text is right-aligned so it ends m_spacing pixels left of hpos.
          var hposText = hpos - m_spacing - txtSize.Width;
          var vcenter = Convert.ToInt32((bounds.Height - txtSize.Height) / 2f);
          graphics.DrawText(m_font, m_textColor, hposText, vcenter, text);

          DrawBorders(graphics, bnds, border);
        }
      }
      else
      {
        // Use original layout
        base.Draw(graphics, bnds, padding, border);
      }
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      base.OnMouseEnter(e);

      // With the animation gone, HasFrames turns false and the gutter stays at full width while
      // hovering.
      m_errorAnim = null;
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);

      if (m_canInspect)
      {
        // A fresh Pong restarts the animation, and the board is handed to the picture processor to
        // draw.
        m_errorAnim = new Pong(ERROR_ANIM_DURATION);
        PictureProcessor.Instance.Draw((IPicture)m_board);
      }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      if (m_inspectHitbox.Contains(e.Location))
      {
        // Noop, prevent message box from showing
        e.Handled = true;
      }
      else
      {
        base.OnMouseDown(e);
      }
    }

    /// <summary>
    /// This is async void, so nothing awaits it. Command failures are therefore caught and logged
    /// here rather than thrown back to the caller.
    /// </summary>
    protected override async void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      // Invoke inspect command
      if (m_inspectHitbox.Contains(e.Location))
      {
        // The local copy ensures the command that passed the null check is the one executed, even
        // if InspectCommand is reassigned meanwhile.
        var command = m_inspectCmd;
        if (command != null)
        {
          try
          {
            if (command is IWindowCommand wndCmd)
            {
              // Invokes the specfied command with access to the parent window
              var wnd = m_board.GetParent();
              await wndCmd.Execute(wnd, CancellationToken.None);
            }
            else
            {
              await command.Execute();
            }
          }
          catch (Exception ex)
          {
            RhinoCode.Logger.Error(ex.ToString());
          }
        }
      }
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();

      // m_colorDark is the message color adjusted by 0.65 for the theme appearance. It serves both
      // as the gradient end and as the command text color.
      m_color = Theme.GetMessageColor(m_kind);
      m_colorDark = m_color.AdjustByTheme(Theme.Appearance, 0.65f);
      m_commandColor = m_colorDark;
    }
  }
}
