/*
 * Hosts error rows in a borderless window with a custom title bar; the rows are stacked top to
 * bottom in a pixel layout, and the window height tracks the sum of their heights. The copy button
 * writes a plain-text version of all rows to the clipboard, and the photo button first unfolds
 * every label. Show and ShowModal build a 500-wide Form or Dialog near a given point and keep it
 * inside that point's screen.
 */
using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

using System;
using System.Text;

namespace Grasshopper2.UI.ErrorFeedback;

internal sealed class ErrorFrame : CustomTitleBar
{
  private readonly ErrorControl[] _controls;
  private readonly PixelLayout _layout;

  public ErrorFrame(string title, params ErrorControl[] controls)
    : base(title)
  {
    _controls = controls;
    _layout = new PixelLayout();
    // Every control starts at the origin; the real positions come from LayoutContent once the
    // frame is shown and the layout has a width.
    foreach (var control in _controls)
      _layout.Add(control, 0, 0);

    ShowInBold = true;
    ShowCopyButton = true;
    ShowPhotoButton = true;
    ShowCloseButton = true;
    CopyInvoked += CopyInvokedHandler;
    PhotoStarting += PhotoStartingHandler;

    Content = _layout;

    Shown += (_, _) => { LayoutContent(); AdjustFormHeight(); };
  }

  private void CopyInvokedHandler(object sender, CustomTitleBarEventArgs e)
  {
    var builder = new StringBuilder();
    builder.AppendLine(TitleText);
    builder.AppendLine();
    foreach (var control in _controls)
    {
      switch (control)
      {
        case ErrorLabel label:
          string colon = ": ";
          // Multi-line content gets a line break after the colon, so it starts on its own line.
          if (label.ContentText.Contains(Environment.NewLine))
            colon += Environment.NewLine;
          builder.AppendLine($"{label.TitleText}{colon}{label.ContentText}");
          builder.AppendLine();
          break;
        case ErrorButton button:
          builder.AppendLine($"{button.TitleText}: {button.ButtonText}");
          builder.AppendLine();
          break;
        case ErrorSeparator:
          builder.AppendLine("———————————————————————————————");
          builder.AppendLine();
          break;
        default:
          builder.AppendLine(control.ToString());
          break;
      }
    }
    Clipboard.Instance.Text = builder.ToString();
  }

  private void PhotoStartingHandler(object sender, CustomTitleBarEventArgs e)
  {
    foreach (var control in _controls)
    {
      if (control is ErrorLabel label)
        label.Folded = false;
    }
    // Three event-loop iterations let the size changes and redraws caused by unfolding run before
    // the photo proceeds.
    Application.Instance.RunIteration();
    Application.Instance.RunIteration();
    Application.Instance.RunIteration();
  }

  private void ControlSizeChangedHandler(object sender, System.EventArgs e)
  {
    LayoutContent();
    AdjustFormHeight();
  }

  private void LayoutContent()
  {
    int y = 0;
    foreach (var control in _controls)
    {
      // The handler is detached while the width is set, because resizing a row can raise
      // SizeChanged, which would otherwise rerun this layout from inside itself.
      control.SizeChanged -= ControlSizeChangedHandler;
      control.Width = _layout.ClientSize.Width;
      _layout.Move(control, 0, y);
      y += control.Height;
      control.SizeChanged += ControlSizeChangedHandler;
    }

    foreach (var control in _controls)
      control.Invalidate();
  }

  private void AdjustFormHeight()
  {
    var form = ParentWindow;
    if (form == null) return;

    int height = TotalHeight;
    if (form.Height != height)
      form.Height = height;
  }

  private int TotalHeight
  {
    get
    {
      int sum = 0;
      foreach (var control in _controls)
        sum += control.Height;
      // The total is the row heights plus a fixed 22 and 1. For example, three 24-pixel labels and
      // one 28-pixel button give 72 + 28 + 23 = 123.
      sum += 22;
      sum += 1;
      return sum;
    }
  }

  public Form Show(PointF location)
  {
    var form = new Form
    {
      Width = 500,
      Height = TotalHeight,
      Topmost = true,
      Resizable = false,
      Minimizable = false,
      Maximizable = false,
      ShowActivated = true,
      ShowInTaskbar = false,
      WindowStyle = WindowStyle.None,
    };

    // The anchor sits 250 to the left of and 300 above the point, so (400, 500) gives (150, 200).
    // MoveInto then shifts the window rectangle inside the screen bounds, and the location is
    // applied on LoadComplete.
    var anchor = location.Move(-250, -300).ToPoint();
    var screen = Screen.FromPoint(location);
    if (!(screen is null))
    {
      var rectangle = new Rectangle(anchor, new Size(form.Width, form.Height));
      rectangle = rectangle.MoveInto(screen.Bounds.ToRectangle());
      anchor = rectangle.Location;
    }

    form.Content = this;
    form.LoadComplete += (_, _) => form.Location = anchor;
    form.Show();

    return form;
  }

  public void ShowModal(PointF location)
  {
    var dialog = new Dialog
    {
      Width = 500,
      Height = TotalHeight,
      Topmost = true,
      Resizable = false,
      Minimizable = false,
      Maximizable = false,
      ShowInTaskbar = false,
      AutoSize = false,
      WindowStyle = WindowStyle.None,
    };

    var anchor = location.Move(-250, -300).ToPoint();
    var screen = Screen.FromPoint(location);
    if (!(screen is null))
    {
      var rectangle = new Rectangle(anchor, new Size(dialog.Width, dialog.Height));
      rectangle = rectangle.MoveInto(screen.Bounds.ToRectangle());
      anchor = rectangle.Location;
    }

    dialog.Content = this;
    dialog.LoadComplete += (_, _) => dialog.Location = anchor;
    dialog.ShowModal();
  }
}
