/*
 * A borderless, non-resizable popup that wraps its content in a CustomTitleBar. While AutoClose is
 * true, it closes when it loses focus. On load it is placed centred just below SourceBox, or
 * centred on the mouse if no box is set, and is then kept on screen.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI
{
  /// <summary>
  /// Internal use only. A popup form window with a custom title bar.
  /// </summary>
  public sealed class TransientForm : Form
  {
    public const int BarHeight = 20;
    public const int EdgeWidth = 1;

    private readonly Size _size;

    public TransientForm(Control content, string title, Size? size = null)
    {
      if (content is null) throw new ArgumentNullException(nameof(content));

      Title = title;
      AutoClose = true;
      Resizable = false;
      ShowActivated = true;
      ShowInTaskbar = false;
      WindowStyle = WindowStyle.None;

      // With no explicit size, the size is taken from the content's current width and height.
      _size = size ?? new Size(content.Width, content.Height);
      TitleBar = new CustomTitleBar(title) { Content = content };
      // Starting a screenshot turns off AutoClose, so the save dialog taking focus does not close
      // the popup.
      TitleBar.PhotoStarting += (a, b) => AutoClose = false;
      Content = TitleBar;

      Load += LoadHandler;
      Closing += ClosingHandler;
      LostFocus += LostFocusHandler;

      Width = _size.Width + EdgeWidth * 2;
      // Content of 200x100 gives a form of 202x121.
      Height = _size.Height + EdgeWidth + BarHeight;
    }

    private void LoadHandler(object sender, EventArgs e)
    {
      if (SourceBox is RectangleF box)
      {
        // Centred horizontally under the box and 5 pixels below its bottom edge.
        Location = box.MiddleBottom.Move(Width * -.5f, EdgeWidth * 5).ToPoint();
      }
      else
      {
        Location = Mouse.Position.Move(Width * -.5f, Height * -.5f).ToPoint();
      }
      this.LimitFormToScreen();
    }

    private void ClosingHandler(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Unhooked while closing, so a focus loss during teardown does not call Close again.
      LostFocus -= LostFocusHandler;
    }

    private void LostFocusHandler(object sender, EventArgs e)
    {
      if (!AutoClose) return;
      try
      {
        Close();
      }
      catch (Exception)
      {
        //If it's already closed, this isn't an error.
      }
    }

    public CustomTitleBar TitleBar { get; }

    /// <summary>
    /// Falls back to Content itself if it is no longer the title bar.
    /// </summary>
    public Control HostedControl => Content is CustomTitleBar titleBar ? titleBar.Content : Content;

    public RectangleF? SourceBox { get; set; } = null;

    public bool AutoClose { get; set; }

  }
}
