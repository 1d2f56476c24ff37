/*
 * Draws an inverted caption strip across the top of a borderless window and lets the user drag the
 * window, close it, save a screenshot of it or trigger a copy action. Padding reserves the strip
 * and a one-pixel edge so the hosted content sits below it. The mouse handlers share the drag Mode
 * and offset fields across down, move and up. Hover tracking records which button the pointer is
 * over so Paint can highlight it, and buttons are hit-tested and drawn from the same bounds
 * properties.
 */
using System;
using System.IO;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper.Diagnostics;
using Grasshopper.Extensions;

using Rhino.UI;

namespace Grasshopper.UI
{
  public class CustomTitleBar : Drawable
  {
    public const int BarHeight = 22;

    public const int EdgeWidth = 1;

    /// <summary>
    /// Drag state: AboutToDrag after a press on the bar, Dragging after the first move with the
    /// button held, and None after release or any non-primary press.
    /// </summary>
    private Mode _mode = Mode.None;

    /// <summary>
    /// Window location minus the screen mouse position at press time, added back to the mouse
    /// position while dragging.
    /// </summary>
    private SizeF _offset;

    /// <summary>
    /// -1 means no button, 0 close, 1 copy, 2 photo.
    /// </summary>
    private int _hoverIndex = -1;

    public CustomTitleBar(string title)
    {
      MouseLeave += (a, b) => HoverIndex = -1;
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

    private int HoverIndex
    {
      get => _hoverIndex;
      set
      {
        // Repaints only when the hovered button actually changes, so moves within one button cause
        // no redraw.
        if (value == _hoverIndex)
          return;
        _hoverIndex = value;
        Invalidate();
      }
    }

    public event EventHandler<CustomTitleBarEventArgs> CopyInvoked;

    public event EventHandler<CustomTitleBarEventArgs> PhotoStarting;

    private RectangleF BarBounds => new RectangleF(0, 0, Width, BarHeight);

    /// <summary>
    /// Close sits at the right end of the bar; photo and copy are laid out from the left, photo
    /// first.
    /// </summary>
    private RectangleF CloseBounds => new RectangleF(Width - BarHeight, 0, 21, 21);

    private RectangleF CopyBounds => new RectangleF(22, 0, 21, 21);

    private RectangleF PhotoBounds => new RectangleF(0, 0, 21, 21);

    private void MouseDownHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        if (!(ParentWindow is Window ptr_owner))
          return;

        // Hit tests run in the order close, photo, copy, then the bar, so a press on a visible
        // button never starts a drag.
        if (ShowCloseButton && CloseBounds.Contains(e.Location, 0f))
        {
          ptr_owner.Close();
          e.Handled = true;
          return;
        }

        if (ShowPhotoButton && PhotoBounds.Contains(e.Location, 0f))
        {
          // Raised before the capture and the save dialog. TransientForm uses it to switch off
          // AutoClose so the dialog taking focus does not close it.
          PhotoStarting?.Invoke(this, new CustomTitleBarEventArgs(this));

          var img = ScreenShotWindow();
          if (img is null)
            return;

          var dialog = new SaveFileDialog
          {
            Title = $"Screencap '{TitleText}'",
            FileName = $"{System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop)}{Path.DirectorySeparatorChar}{TitleText}.png"
          };
          dialog.Filters.Add(new FileFilter("Portable Network Graphics", ".png"));
          if (dialog.ShowDialog(RhinoEtoApp.MainWindow) == DialogResult.Ok)
            img.Save(dialog.FileName);
          return;
        }

        if (ShowCopyButton && CopyBounds.Contains(e.Location, 0f))
        {
          CopyInvoked?.Invoke(this, new CustomTitleBarEventArgs(this));
          return;
        }

        if (BarBounds.Contains(e.Location, 0f))
        {
          _mode = Mode.AboutToDrag;
          // Example: window at (100,50) and mouse at (130,60) give an offset of (-30,-10). A later
          // mouse position of (200,80) moves the window to (170,70).
          _offset = new SizeF(ptr_owner.Location.X - Mouse.Position.X, ptr_owner.Location.Y - Mouse.Position.Y);
          e.Handled = true;
          return;
        }
      }
      else
      {
        _mode = Mode.None;
      }
    }

    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        if (_mode == Mode.AboutToDrag)
          _mode = Mode.Dragging;

        if (_mode == Mode.Dragging)
        {
          if (ParentWindow is Window window)
            window.Location = (Mouse.Position + _offset).ToPoint();
        }

        e.Handled = true;
      }

      // Hover is only tracked with no button held. A held primary button falls through to clearing
      // the hover index.
      if (e.Buttons == MouseButtons.None)
      {
        if (ShowCloseButton && CloseBounds.Contains(e.Location, 0f))
        {
          HoverIndex = 0;
          return;
        }

        if (ShowCopyButton && CopyBounds.Contains(e.Location, 0f))
        {
          HoverIndex = 1;
          return;
        }

        if (ShowPhotoButton && PhotoBounds.Contains(e.Location, 0f))
        {
          HoverIndex = 2;
          return;
        }
      }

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
      // The background uses the system text colour and the foreground a contrast of it, which
      // gives a bar inverted from normal controls.
      var bg = SystemColors.ControlText;
      var fg = SystemColors.ControlText.Contrast(0.8f);

      e.Graphics.Clear(bg);

      var font = ShowInBold ? SystemFonts.Bold(12f) : SystemFonts.TitleBar(12f);
      // The title is centred on the bar and raised two pixels.
      e.Graphics.DrawCenteredText(BarBounds.Center.Move(0, -2), font, fg, TitleText);

      DrawCloseButton(e.Graphics, bg, fg);
      DrawPhotoButton(e.Graphics, bg, fg);
      DrawCopyButton(e.Graphics, bg, fg);
    }

    private void DrawHoverBox(Graphics graphics, RectangleF box)
    {
      box = box.AdjustSides(-1);

      graphics.FillRectangle(SystemColors.Highlight, box);
      graphics.DrawRectangle(SystemColors.HighlightText, box);
    }

    private void DrawCloseButton(Graphics graphics, Color back, Color fore)
    {
      if (!ShowCloseButton)
        return;

      var box = CloseBounds;
      if (HoverIndex == 0)
        DrawHoverBox(graphics, box);

      using (var pen = new Pen(fore, 3))
      {
        pen.LineCap = PenLineCap.Round;

        graphics.DrawLine(pen, box.PointAt(0.3f, 0.3f), box.PointAt(0.7f, 0.7f));
        graphics.DrawLine(pen, box.PointAt(0.3f, 0.7f), box.PointAt(0.7f, 0.3f));
      }
    }

    private void DrawPhotoButton(Graphics graphics, Color back, Color fore)
    {
      if (!ShowPhotoButton)
        return;

      var box = PhotoBounds;
      if (HoverIndex == 2)
        DrawHoverBox(graphics, box);

      // A camera body is inset from the button box, with a background-coloured circle of radius 3
      // at its centre as the lens.
      var rect = RectangleF.FromSides(box.Left + 3, box.Top + 4, box.Right - 2, box.Bottom - 4);

      using (var brush = new SolidBrush(fore))
      using (var path = rect.ToRoundedRectangle(2))
        graphics.FillPath(brush, path);
      using (var bg = new Pen(back, 2))
        graphics.DrawCircle(bg, new CircleF(rect.Center, 3));
    }

    private void DrawCopyButton(Graphics graphics, Color back, Color fore)
    {
      if (!ShowCopyButton)
        return;
      // The copy glyph is drawn only while CopyInvoked has at least one subscriber.
      if (CopyInvoked == null)
        return;

      var box = CopyBounds;
      if (HoverIndex == 1)
        DrawHoverBox(graphics, box);

      using (var pen = new Pen(fore, 3))
      {
        pen.LineCap = PenLineCap.Round;

        // A vertical stem plus a downward chevron form an arrow.
        graphics.DrawLine(pen, box.PointAt(0.5f, 0.3f), box.PointAt(0.5f, 0.6f));
        graphics.DrawLines(pen,
          box.PointAt(0.3f, 0.5f),
          box.PointAt(0.5f, 0.7f),
          box.PointAt(0.7f, 0.5f));
      }
    }

    public Bitmap ScreenShotWindow()
    {
      try
      {
        if (!(ParentWindow is Window window))
          return null;

        // Captures only the part of the window lying on the screen that holds its bounds. The
        // intersection is shifted by the screen origin because GetImage takes a rectangle relative
        // to that screen.
        var screen = Screen.FromRectangle(window.Bounds);
        if (screen is null)
          return null;

        var bounds = screen.Bounds.ToRectangle();
        bounds = Rectangle.Intersect(bounds, window.Bounds);
        var image = screen.GetImage(new RectangleF(bounds.X - screen.Bounds.X, bounds.Y - screen.Bounds.Y, bounds.Width, bounds.Height));

        if (image is Bitmap bmp)
          return bmp;

        // Images that are not already Bitmaps are redrawn into a 32-bit bitmap, and the original
        // is disposed.
        bmp = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppRgb);
        using (var g = new Graphics(bmp))
          g.DrawImage(image, 0f, 0f, bmp.Width, bmp.Height);
        image.Dispose();

        return bmp;
      }
      catch (Exception ex)
      {
        // Failures are logged and reported as null, and the photo click then does nothing.
        Logger.Add(ex, "CustomTitleBar.ScreenShotWindow()");

        return null;
      }
    }

    private enum Mode { None, AboutToDrag, Dragging }
  }
}
