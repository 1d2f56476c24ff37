/*
 * Pops up a borderless, non-resizable window that wraps a given control in a CustomTitleBar. It
 * places itself below a source rectangle or around the mouse, and closes when it loses focus while
 * AutoClose is on. Starting a screenshot from the title bar turns AutoClose off so the save dialog
 * does not dismiss the form.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper.Extensions;

namespace Grasshopper.UI
{
  public sealed class TransientForm : Form
  {
    public const int BarHeight = 20;

    public const int EdgeWidth = 1;

    private readonly Size _size;

    public TransientForm(Control content, string title, Size? size = null)
    {
      if (content is null)
        throw new ArgumentNullException(nameof(content));

      Title = title;
      AutoClose = true;
      Resizable = false;
      ShowActivated = true;
      ShowInTaskbar = false;
      WindowStyle = WindowStyle.None;

      // Without an explicit size, the content's current size is used.
      _size = size ?? new Size(content.Width, content.Height);

      TitleBar = new CustomTitleBar(title)
      {
        Content = content
      };
      TitleBar.PhotoStarting += (a, b) => AutoClose = false;

      Content = TitleBar;
      Load += LoadHandler;
      Closing += ClosingHandler;
      LostFocus += LostFocusHandler;

      // Width adds the left and right edges; height adds the bottom edge and the bar.
      Width = _size.Width + 2;
      Height = _size.Height + EdgeWidth + BarHeight;
    }

    private void LoadHandler(object sender, EventArgs e)
    {
      if (SourceBox.HasValue)
      {
        // Centred horizontally under the source box with a five-pixel gap; otherwise centred on
        // the mouse. Either way it is then kept on screen.
        Location = SourceBox.Value.MiddleBottom.Move((Width * -0.5f), 5).ToPoint();
      }
      else
      {
        Location = Mouse.Position.Move((Width * -0.5f), (Height * -0.5f)).ToPoint();
      }

      this.LimitFormToScreen();
    }

    private void ClosingHandler(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Unhooked so the focus change during closing does not call Close again.
      LostFocus -= LostFocusHandler;
    }

    private void LostFocusHandler(object sender, EventArgs e)
    {
      if (!AutoClose)
        return;

      try
      {
        Close();
      }
      catch {}
    }

    public CustomTitleBar TitleBar { get; }

    public Control HostedControl => Content is CustomTitleBar c ? c.Content : Content;

    public RectangleF? SourceBox { get; set; } = null;

    public bool AutoClose { get; set; }
  }
}
