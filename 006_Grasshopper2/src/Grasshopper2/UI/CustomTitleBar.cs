/*
 * Shows a title strip across the top of its own Content and handles three optional buttons on it
 * (close, screenshot, copy), plus dragging the parent window by the strip. On a primary press, the
 * click is tested against the button rectangles in the order close, photo, copy, and anything else
 * on the strip starts a drag. A move with the button held turns that pending drag into a real one
 * and moves the window; a move with no button held only updates the hover index, which the paint
 * methods read. Release ends the drag. On macOS close and copy sit on the left and photo on the
 * right; elsewhere the sides swap.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI
{
  /// <summary>
  /// Internal use only. Custom title bar for use with <see cref="TransientForm"/>.
  /// </summary>
  public class CustomTitleBar : Drawable
  {
    /// <summary>
    /// Serves as the top padding, so the hosted Content starts below the strip, and as the hit-test
    /// height of the strip.
    /// </summary>
    public const int BarHeight = 22;
    public const int EdgeWidth = 1;

    public event EventHandler<CustomTitleBarEventArgs> CopyInvoked;
    public event EventHandler<CustomTitleBarEventArgs> PhotoStarting;

    /// <summary>
    /// Drag state, set on mouse down, advanced on move and reset on mouse up.
    /// </summary>
    private Mode _mode = Mode.None;
    private SizeF _offset;
    /// <summary>
    /// -1 means no button is hovered; 0 is close, 1 is copy and 2 is photo, matching the checks in
    /// the paint methods.
    /// </summary>
    private int _hoverIndex = -1;

    private readonly bool _osx = Rhino.Runtime.HostUtils.RunningOnOSX;

    private readonly IIcon _iconCamera = AbstractIcon.FromName("Camera21x21");

    public CustomTitleBar(string title)
    {
      MouseLeave += (a,b) => HoverIndex = -1;
      MouseDown += MouseDownHandler;
      MouseMove += MouseMoveHandler;
      MouseUp += MouseUpHandler;
      Paint += PaintHandler;
      Padding = new Padding(EdgeWidth, BarHeight, EdgeWidth, EdgeWidth);

      TitleText = title ?? string.Empty;
      ShowInBold = false;
      ShowCopyButton = false;
      ShowCloseButton = true;
      ShowPhotoButton = true;
    }

    public string TitleText { get; }

    public bool ShowCloseButton { get; set; }

    public bool ShowPhotoButton { get; set; }

    public bool ShowCopyButton { get; set; }

    public bool ShowInBold { get; set; }

    /// <summary>
    /// Repaints only when the value changes, so moving within one button does not redraw the bar.
    /// </summary>
    private int HoverIndex
    {
      get => _hoverIndex;
      set
      {
        if (value == _hoverIndex) return;
        _hoverIndex = value;
        Invalidate();
      }
    }

    private RectangleF BarBounds => new RectangleF(0, 0, Width, BarHeight);

    /// <summary>
    /// With Width 300 on Windows, close starts at x 278, copy at 256 and photo at 0; on macOS close
    /// is at 0, copy at 22 and photo at 278.
    /// </summary>
    private RectangleF CloseBounds => _osx ? new RectangleF(0, 0, 21, 21) : new RectangleF(Width - BarHeight, 0, 21, 21);

    private RectangleF CopyBounds => _osx ? new RectangleF(22, 0, 21, 21) : new RectangleF(Width - 44, 0, 21, 21);

    private RectangleF PhotoBounds => !_osx ? new RectangleF(0, 0, 21, 21) : new RectangleF(Width - BarHeight, 0, 21, 21);

    private void MouseDownHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        // Without a parent window there is nothing to close or drag, so the click is ignored.
        if (!(ParentWindow is { } window)) return;

        // Buttons are checked before the strip, so a click on a button never starts a drag.
        if (ShowCloseButton && CloseBounds.Contains(e.Location))
        {
          window.Close();
          e.Handled = true;
        }
        else if (ShowPhotoButton && PhotoBounds.Contains(e.Location))
        {
          // Raised before the capture, so a subscriber can react before the save dialog takes
          // focus.
          PhotoStarting?.Invoke(this, new CustomTitleBarEventArgs(this));
          if (!(ScreenShotWindow() is { } image)) return;
          var dialog = new SaveFileDialog
          {
            Title = $"Screencap '{TitleText}'",
            FileName = $"{Environment.GetFolderPath(Environment.SpecialFolder.Desktop)}{System.IO.Path.DirectorySeparatorChar}{TitleText}.png",
            Filters =
            {
              new FileFilter("Portable Network Graphics", ".png")
            }
          };
          if (dialog.Show(null) == DialogResult.Ok)
          {
            image.Save(dialog.FileName);
          }
        }
        else if (ShowCopyButton && CopyBounds.Contains(e.Location))
        {
          CopyInvoked?.Invoke(this, new CustomTitleBarEventArgs(this));
        }
        else if (BarBounds.Contains(e.Location))
        {
          _mode = Mode.AboutToDrag;
          // Stores the window position relative to the cursor: with the window at (100,50) and the
          // mouse at (130,60) the offset is (-30,-10).
          _offset = new SizeF(window.Location.X - Mouse.Position.X, window.Location.Y - Mouse.Position.Y);
          e.Handled = true;
        }
      }
      else
      {
        // Any other button cancels a pending drag.
        _mode = Mode.None;
      }
    }

    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        if (_mode == Mode.AboutToDrag)
        {
          _mode = Mode.Dragging;
        }

        if (_mode == Mode.Dragging)
        {
          if (ParentWindow is { } window)
          {
            // Continuing the example, moving the mouse to (200,100) places the window at (170,90).
            window.Location = (Mouse.Position + _offset).ToPoint();
          }
        }
        e.Handled = true;
      }
      // Hover is only tracked while no button is held.
      if (e.Buttons == MouseButtons.None)
      {
        if (ShowCloseButton && CloseBounds.Contains(e.Location))
        {
          HoverIndex = 0;
          return;
        }
        if (ShowCopyButton && CopyBounds.Contains(e.Location))
        {
          HoverIndex = 1;
          return;
        }
        if (ShowPhotoButton && PhotoBounds.Contains(e.Location))
        {
          HoverIndex = 2;
          return;
        }
      }
      // Reached while dragging or when the pointer is over no visible button.
      HoverIndex = -1;
    }

    private void MouseUpHandler(object sender, MouseEventArgs e)
    {
      if (_mode == Mode.AboutToDrag || _mode == Mode.Dragging)
      {
        _mode = Mode.None;
        _offset = SizeF.Empty;
        e.Handled = true;
      }
    }

    private void PaintHandler(object sender, PaintEventArgs e)
    {
      var back = SystemColors.ControlText;
      var fore = SystemColors.ControlText.Contrast();

      // The strip uses the text colour as its background and a contrasting colour for text and
      // buttons, so it appears inverted.
      e.Graphics.Clear(back);
      var font = ShowInBold ? OsFonts.Bold(12) : OsFonts.TitleBar(12);
      e.Graphics.DrawCenteredText(BarBounds.Center.Move(0, -2f), font, fore, TitleText);

      DrawCloseButton(e.Graphics, back, fore);
      DrawPhotoButton(e.Graphics, back, fore);
      DrawCopyButton(e.Graphics, back, fore);
    }

    private void DrawCloseButton(Graphics graphics, Color back, Color fore)
    {
      if (!ShowCloseButton) return;

      var bounds = CloseBounds.AdjustSides(-EdgeWidth * 5);
      graphics.FillEllipse(fore.MoveTo(back, 0.1f, true), bounds);
      bounds = bounds.Move(-EdgeWidth * .5f, -EdgeWidth * .5f);

      using (new Pen(Colors.Magenta, EdgeWidth * .5f))
      {
        graphics.DrawEllipse(fore, bounds);
      }

      // The cross is drawn only while the close button is hovered.
      if (HoverIndex == 0)
      {
        using (var pen = new Pen(back, 1.5f))
        {
          pen.LineCap = PenLineCap.Round;
          graphics.DrawLine(pen, bounds.PointAt(0.3f, 0.3f), bounds.PointAt(0.7f, 0.7f));
          graphics.DrawLine(pen, bounds.PointAt(0.3f, 0.7f), bounds.PointAt(0.7f, 0.3f));
        }
      }
    }

    private void DrawPhotoButton(Graphics graphics, Color back, Color fore)
    {
      if (!ShowPhotoButton) return;

      var bounds = RectangleF.FromCenter(PhotoBounds.Center, new SizeF(21, 21));
      var context = new IconContext(Context.CreateFromGraphics(graphics, back), bounds, back);
      // The camera icon is drawn in its disabled style unless the pointer is over it.
      if (HoverIndex != 2)
      {
        context = context.WithDisabledFilter();
      }

      _iconCamera?.Draw(context);
    }

    private void DrawCopyButton(Graphics graphics, Color back, Color fore)
    {
      if (!ShowCopyButton) return;
      // Without a CopyInvoked subscriber the button is not drawn.
      if (CopyInvoked is null) return;

      var bounds = CopyBounds.AdjustSides(-EdgeWidth * 5);
      graphics.FillEllipse(fore.MoveTo(back, 0.1f, true), bounds);
      bounds = bounds.Move(-EdgeWidth * .5f, -EdgeWidth * .5f);

      using (new Pen(Colors.Magenta, EdgeWidth * .5f))
      {
        graphics.DrawEllipse(fore, bounds);
      }

      if (HoverIndex == 1)
      {
        // Hovering adds a smaller filled dot inside the circle.
        graphics.FillEllipse(back.MoveTo(fore, 0.2f, true), CopyBounds.AdjustSides(-8));
      }
    }

    /// <summary>
    /// Returns the part of the screen covered by the parent window, clipped to the screen that
    /// contains it. If the image is not already a Bitmap, it is copied into a 24-bit one and
    /// disposed. Returns null when there is no window or screen, or when an error occurs, which is
    /// logged.
    /// </summary>
    public Bitmap ScreenShotWindow()
    {
      try
      {
        if (!(ParentWindow is { } window)) return null;
        if (!(Screen.FromRectangle(window.Bounds) is { } screen)) return null;
        var rect = screen.Bounds.ToRectangle();
        rect = Rectangle.Intersect(rect, window.Bounds);

        // Converts to screen-local coordinates: with the screen at (1920,0) and the window at
        // (2000,100) sized 300x200, the captured region is (80,100,300,200).
        var image = screen.GetImage(new RectangleF(rect.X - screen.Bounds.X, rect.Y - screen.Bounds.Y, rect.Width, rect.Height));
        if (image is Bitmap bitmap) return bitmap;

        bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
        using (var graphics = new Graphics(bitmap))
        {
          graphics.DrawImage(image, 0, 0, bitmap.Width, bitmap.Height);
        }
        image.Dispose();
        return bitmap;
      }
      catch (Exception ae)
      {
        Diagnostics.Logger.Add(ae, $"{nameof(CustomTitleBar)}.{nameof(ScreenShotWindow)}()");
        return null;
      }
    }

    private enum Mode
    {
      None,
      AboutToDrag,
      Dragging,
    }
  }
}
