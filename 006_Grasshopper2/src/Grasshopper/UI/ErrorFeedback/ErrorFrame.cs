/*
 * Window content that stacks error controls top to bottom in a pixel layout and sizes its host
 * window to their combined height. Its title bar offers copy-to-clipboard and photo buttons.
 * Layout runs first when the frame is shown, then again whenever a control changes size, such as a
 * label folding, so the window follows its rows. Show and ShowModal each wrap the frame in a new
 * borderless, topmost window placed near a point and kept on its screen.
 */
using System;
using System.Text;

using Grasshopper;
using Grasshopper.UI.Flex;

using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;

namespace Grasshopper.UI.ErrorFeedback
{
  internal sealed class ErrorFrame : CustomTitleBar
  {
    #region fields
    private readonly ErrorControl[] _controls;
    private readonly PixelLayout _layout;
    #endregion


    #region construction
    public ErrorFrame(string title, params ErrorControl[] controls)
      :base(title)
    {
      _controls = controls;

      _layout = new PixelLayout();
      // Every control starts at the origin; LayoutContent assigns the real positions once the
      // frame is shown.
      foreach (var control in _controls)
        _layout.Add(control, 0, 0);

      ShowInBold = true;
      ShowCopyButton = true;
      ShowPhotoButton = true;
      ShowCloseButton = true;

      CopyInvoked += CopyInvokedHandler;
      PhotoStarting += PhotoStartingHandler;

      Content = _layout;
      Shown += (o, e) => { LayoutContent(); AdjustFormHeight(); };
    }
    #endregion

    #region handlers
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
            var spacer = ": ";
            // Multi-line content starts on its own line after "Title:". Single-line content
            // follows "Title: " directly.
            if (label.ContentText.Contains(Environment.NewLine))
              spacer += Environment.NewLine;

            builder.AppendLine(label.TitleText + spacer + label.ContentText);
            builder.AppendLine();
            break;

          case ErrorButton button:
            builder.AppendLine(button.TitleText + ": " + button.ButtonText);
            builder.AppendLine();
            break;

          case ErrorSeparator separator:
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

    /// <summary>
    /// Before a photo, every label is unfolded so the image shows all the text. The event loop is
    /// then run so the resulting resize and redraw happen first.
    /// </summary>
    private void PhotoStartingHandler(object sender, CustomTitleBarEventArgs e)
    {
      foreach (var control in _controls)
      {
        if (control is ErrorLabel label)
          label.Folded = false;
      }

      Application.Instance.RunIteration();
      Application.Instance.RunIteration();
      Application.Instance.RunIteration();
    }

    private void ControlSizeChangedHandler(object sender, EventArgs e)
    {
      LayoutContent();
      AdjustFormHeight();
    }
    #endregion

    #region helpers
    private void LayoutContent()
    {
      int y = 0;

      foreach (var control in _controls)
      {
        // The handler is detached while width and position are set, then reattached, so these
        // changes do not re-enter LayoutContent. Rows go at running y offsets, e.g. heights 24, 24
        // and 5 give y = 0, 24 and 48.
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

      // Height is only written when it differs from the current height.
      int suggestedHeight = TotalHeight;
      if (form.Height != suggestedHeight)
        form.Height = suggestedHeight;
    }

    private int TotalHeight
    {
      get
      {
        int height = 0;
        foreach (var control in _controls)
          height += control.Height;

        // Sum of the row heights plus the title bar and border, e.g. five folded labels give 5 ×
        // 24 + 22 + 1 = 143.
        const int titleHeight = 22;
        height += titleHeight;

        const int borderSize = 1;
        height += borderSize;

        return height;
      }
    }
    #endregion

    #region methods
    public Form Show(PointF location)
    {
      var win = new Form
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

      // The window is anchored 250 left of and 300 above the point, which centres the 500-wide
      // window horizontally on it. It is then pushed fully inside that point's screen. The
      // position is applied on LoadComplete.
      var anchor = location.Move(-250, -300).ToPoint();
      var screen = Screen.FromPoint(location);
      if (screen != null)
      {
        var rect = new Rectangle(anchor, new Size(win.Width, win.Height));
        rect = rect.MoveInto(screen.Bounds.ToRectangle());
        anchor = rect.Location;
      }

      win.Content = this;
      win.LoadComplete += (_, _0) =>
      {
        win.Location = anchor;
      };
      win.Show();

      return win;
    }

    public void ShowModal(PointF location)
    {
      var win = new Dialog()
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

      // Same placement as Show, but the dialog blocks until it is closed and no window is
      // returned.
      var anchor = location.Move(-250, -300).ToPoint();
      var screen = Screen.FromPoint(location);
      if (screen != null)
      {
        var rect = new Rectangle(anchor, new Size(win.Width, win.Height));
        rect = rect.MoveInto(screen.Bounds.ToRectangle());
        anchor = rect.Location;
      }

      win.Content = this;
      win.LoadComplete += (_, _0) =>
      {
        win.Location = anchor;
      };
      
      win.ShowModal();
    }
    #endregion
  }
}
